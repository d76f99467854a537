/// <summary>
/// Lobby kinds stored as bytes; value 1 is skipped, so SqlLobby is 2.
/// </summary>
public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

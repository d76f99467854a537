/// <summary>
/// Internal kinds of room join request, from creating a room to joining or creating one.
/// </summary>
internal enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom,
}

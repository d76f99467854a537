/// <summary>
/// Room join behaviours stored in one byte, numbered explicitly from 0 to 3.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3
}

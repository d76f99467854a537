/// <summary>
/// Four kinds of bonus crate, numbered implicitly from basic at zero.
/// </summary>
public enum BonusCrateType
{
    basic,
    special,
    weapon,
    pvpBoosts
}

/// <summary>
/// Which value of a weapon parameter to read: with the upgrades bought so far, or at the lowest or
/// highest upgrade level.
/// </summary>
public enum WeaponParametersGetterTypes
{
    current,
    min,
    max
}

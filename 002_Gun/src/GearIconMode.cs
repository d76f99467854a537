using System;

/// <summary>
/// Icon mode flags.
/// </summary>
[Flags]
public enum GearIconMode
{
    /// <summary>
    /// Each member is its own bit, so values combine with |. E.g. BigResolution | Glow = 9.
    /// </summary>
    None = 0,

    // image size flags
    BigResolution = 1 << 0,
    SmallResolution = 1 << 1,

    // texture clamp mode
    Clamped = 1 << 2,

    Glow = 1 << 3,
    
}

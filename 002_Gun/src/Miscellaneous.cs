/*
 * Shared enums for connection state, network packages, build and platform filters, easing and
 * enemy shooting, plus generic event delegates.
 */
using UnityEngine;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

/// <summary>
/// Stored as a byte; invalidPackage is 7 and sits after the seven other package kinds, numbered 0
/// to 6.
/// </summary>
public enum AvailableDataPackages : byte
{
    playerShootPackage = 0,
    pingPackage = 1,
    readyToPlayPackage = 2,
    startMatchPackage = 3,
    syncGameTimePackage = 4,
    helloPackage = 5,
    levelLoadedPackage = 6,
    invalidPackage = 7
}

public enum ActiveBuild
{
    All,
    OnlyInEditor,
    OnlyInGame
}

public enum ActivePlatform
{
    All,
    Android,
    iOS,
    PC
}

public enum EaseType
{
    NO_EASE,
    SINE_IN_OUT,
    SINE_CONVEX_10,
    SINE_CONVEX_01,
    SINE_CONCAVE_10,
    SINE_CONCAVE_01,
    EXP_IN,
    EXP_OUT
}

/// <summary>
/// The values are explicit and do not follow declaration order: WAIT_FOR_AIM is 6 and TAUNT is 7,
/// so each action is identified by its number, not its position.
/// </summary>
public enum EnemyShootingActionType
{
    WAIT_FOR_SHOOT = 0,
    WAIT_FOR_AIM = 6,
    RELOAD = 1,
    SERIE_DELAY = 2,
    TAUNT = 7,
    SHOOT_AND_MISS = 3,
    SHOOT_AND_HIT = 4,
    NOT_SHOOTING = 5
}

/// <summary>
/// Event callback delegates taking zero to five typed arguments.
/// </summary>
public delegate void EvtDelegate();
public delegate void EvtDelegate<T1>(T1 arg1);
public delegate void EvtDelegate<T1, T2>(T1 arg1, T2 arg2);
public delegate void EvtDelegate<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
public delegate void EvtDelegate<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
public delegate void EvtDelegate<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

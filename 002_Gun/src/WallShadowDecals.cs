/// <summary>
/// How many decals a baked shadow casts on the walls around it.
/// </summary>
public enum WallShadowDecals
{
    oneUltraSurround,
    twoDecals,
    fourDecals
}

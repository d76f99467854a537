/// <summary>
/// Older name of the armed enemy type, kept as a constant of Enemy.Type.
/// </summary>
public static class EnemyTypes
{
    public const Enemy.Type Terrorist = Enemy.Type.normal;
}

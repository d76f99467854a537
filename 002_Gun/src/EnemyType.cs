/// <summary>
/// Older names of the armed enemy type, kept as constants of Enemy.Type.
/// </summary>
public static class EnemyType
{
    public const Enemy.Type Major = Enemy.Type.normal;
    public const Enemy.Type Chekist = Enemy.Type.normal;
}

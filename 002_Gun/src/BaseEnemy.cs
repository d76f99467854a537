using UnityEngine;

/// <summary>
/// Base of every enemy. Older scripts compare an enemy's type against names of their own, so
/// EnemyType keeps those names as constants of Enemy.Type.
/// </summary>
public abstract class BaseEnemy : MonoBehaviour
{
    public static class EnemyType
    {
        public const Enemy.Type Ground = Enemy.Type.normal;
        public const Enemy.Type snowman = Enemy.Type.normal;
    }
}

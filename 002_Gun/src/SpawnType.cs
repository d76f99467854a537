/// <summary>
/// What a Spawn brings in. Enemy has older names (OneEnemy, exactAmount) kept as the same value.
/// </summary>
public enum SpawnType
{
    None,
    Enemy,
    SpawnSet,
    OneEnemy = Enemy,
    exactAmount = Enemy
}

/*
 * Holds two inspector-assigned enemy commands and an integer level, which defaults to 1, with no
 * behaviour of its own.
 */
using UnityEngine;

public class EnemySwapPrefabs : MonoBehaviour {
   public EnemyCommandCustom         shieldActionToReplace;
   public EnemyCommandCustom         shieldActionAsReplacement;
   public int                        hostageAllowedLevel = 1;
}

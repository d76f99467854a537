/*
 * Holds an inspector-set link to an Enemy, plus a bone name.
 */
using UnityEngine;

public class EnemyPointer : MonoBehaviour
{
	public Enemy enemyPointer;
	public string parentBoneName;
}

/*
 * Holds a public, serialized array of GameObject references and no logic.
 */
using UnityEngine;

public class BehaviorArray : MonoBehaviour
{
	public GameObject[]	array;
}

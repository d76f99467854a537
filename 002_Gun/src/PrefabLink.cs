/*
 * Holds a prefab reference and a mesh reference, with no behaviour.
 */
using UnityEngine;

public class PrefabLink : MonoBehaviour {

	public GameObject prefab;
	public Mesh mesh;

}

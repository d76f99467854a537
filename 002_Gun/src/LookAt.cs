/*
 * Turns this object every frame to face target, when one is set.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
	public Transform target;
	public Vector3 offset;

	void Update()
	{
		if(target != null)
		{
			transform.LookAt(target);
		}
	}
}

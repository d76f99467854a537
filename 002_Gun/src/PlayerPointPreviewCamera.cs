/*
 * Removes its own GameObject as soon as it wakes.
 */
using Gun.Map;
using UnityEngine;

[ExecuteInEditMode]
public class PlayerPointPreviewCamera : MonoBehaviour
{
	void Awake()
	{
		Destroy(gameObject);
	}
}

/*
 * Turns its own GameObject off as soon as the component wakes.
 */
using UnityEngine;

public class DisableInReleaseBuild : MonoBehaviour 
{
	void Awake()
	{
		gameObject.SetActive(false);
	}

}

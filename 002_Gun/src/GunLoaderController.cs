/*
 * Spins this object's first child 3 degrees per frame about the negative z axis.
 */
using UnityEngine;

public class GunLoaderController : MonoBehaviour {

	private Transform LoaderSpinner;

	private void Awake()
	{
		LoaderSpinner = transform.GetChild(0);
	}

	private void Update()
    {
		LoaderSpinner.Rotate(-Vector3.forward, 3);
    }
}

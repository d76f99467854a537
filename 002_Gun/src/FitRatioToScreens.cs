/*
 * Scales the first child camera's local z by how the screen aspect differs from 16:9, keeping
 * framing similar.
 */
using UnityEngine;

public class FitRatioToScreens : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Transform cam = transform.GetChild(0);
		float distance = cam.localPosition.z;
		float standartRatio = 16f/9f;

		float ratio = (float)Screen.width/(float)Screen.height/standartRatio;

		distance /= ratio;

		if (Mathf.Abs(ratio - 1f) > 0.2f)
		{
			distance *= 1.05f;
		}

		cam.localPosition = new Vector3(0f, 0f, distance);
	}
}

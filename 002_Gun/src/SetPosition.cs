using UnityEngine;

public class SetPosition : MonoBehaviour
{

	// Use this for initialization
	void Start ()
    {
        // The position is fixed; any local position set in the inspector is overwritten in Start.
        transform.localPosition = new Vector3(0, -800.0056f, 624.4f);
	}

}

/*
 * Holds a serialized tutorial step reference for derived tooltip managers.
 */
using UnityEngine;

public class TooltipsManager : MonoBehaviour {

	[SerializeField]
	protected MenuTutorialStep _MenuTutorialStep;
}

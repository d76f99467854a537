/*
 * Holds a configurable URL and receives OnClick messages.
 */
using UnityEngine;

public class OpenUrlButton : MonoBehaviour {

	public string url;

	void OnClick()
	{
	}
}

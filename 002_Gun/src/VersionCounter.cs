using UnityEngine;



/// <summary>
/// Clears the label at start, so whatever text the prefab holds is never shown.
/// </summary>
public class VersionCounter : MonoBehaviour {

	public UILabel label;
	
	// Use this for initialization
	void Start () {
		label.text = string.Empty;
	}
}

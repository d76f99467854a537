/*
 * Sets the assigned label to whatever text SetData receives; the enable and disable hooks do
 * nothing.
 */
using UnityEngine;
 
public class PvPScoreNotifier : MonoBehaviour {
	#region Private Fields
	[SerializeField]
	private UILabel _textContainer;
	#endregion

	#region Public Methods
	void OnEnable() {
	}

	void OnDisable() {
	}

	public void SetData(string newText) {
		_textContainer.text = newText;
	}
	#endregion
}

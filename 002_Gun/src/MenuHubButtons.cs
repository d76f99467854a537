/*
 * Wraps one menu button GameObject, caching its transform, start position, background, the child
 * "MenuStripe_icon" image, its first child Text and its UIMapButton view name, so the button's
 * highlight can be toggled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuHubButtons {

	public Transform _Transform;
	public Vector3 _StartPos;

	public Image _Background;
	public Image _Icon;
	public Text _Name;

	public string _ViewName;

	public static Color _MainBlueColor;

	public MenuHubButtons(GameObject o)
	{	
		_Transform = o.transform;
		_StartPos = _Transform.position;

		_Background = o.GetComponent<Image>();
		_Icon = _Transform.FindChild("MenuStripe_icon").GetComponent<Image>();
		_Name = _Transform.GetComponentInChildren<Text>();
		_ViewName = _Transform.GetComponent<UIMapButton>().ViewName;
	}

	/// <summary>
	/// A selected button gets the shared static blue background with a white icon and label, and an
	/// unselected one a white background with black icon and label.
	/// </summary>
	public void SetButtonClicked(bool isClicked)
	{
		_Background.color = !isClicked ? Color.white : _MainBlueColor;
		_Icon.color = !isClicked ? Color.black : Color.white;
		_Name.color = !isClicked ? Color.black : Color.white;
	}
}

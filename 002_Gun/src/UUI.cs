/*
 * Keeps a static reference to the first UUI instance and gives other scripts the menu toggle, a
 * shared button sound and the arsenal panel's ArsenalWeaponController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using ReportResults = ArsenalWeaponController;

using Hashtable = ExitGames.Client.Photon.Hashtable;

public class UUI : MonoBehaviour
{
	public static UUI instance = null;
	public GameObject _ArsenalPanel;
	ArsenalWeaponController _ArsenalWeaponController;
	public Image Progressbar;
	public Text ConnectionError;
	public GameObject UI_Menu;

	public AudioClip Menu01ButtonSound;

	/// <summary>
	/// A duplicate disables itself and leaves instance on the first object, but it still caches its
	/// own controller.
	/// </summary>
	private void Awake ()
	{
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log ("secound instance error");
			this.enabled = false;
		}
		_ArsenalWeaponController = _ArsenalPanel.GetComponent<ArsenalWeaponController> ();
	}

	/// <summary>
	/// Init is called on every request, before the cached controller is returned.
	/// </summary>
	public ArsenalWeaponController GetArsenalWeaponController ()
	{
		_ArsenalWeaponController.Init ();
		return _ArsenalWeaponController;
	}

	public void SetUIMenuActive (bool isActive)
	{
		UI_Menu.SetActive (isActive);
	}
}

/*
 * Makes the real-aiming and crosshair-aiming buttons a two-option radio group, preselects one from
 * the weapon's zoom mode, and on click selects the pressed button and passes the choice to
 * SetAiming.
 */
using UnityEngine;
using UnityHelpers;

public class AimSwitcher : MonoBehaviour
{
	public GameObject realAimingBtn;
	public GameObject crosshairAimingBtn;
	public GameObject PlayerWeaponOwner;

	private PlayerWeapon weaponController;
	private RadioObjectsGroup radioGroup;

	void Start()
	{
		weaponController = PlayerWeaponOwner == null ? null : PlayerWeaponOwner.GetComponent<PlayerWeapon>();
		radioGroup = GetComponent<RadioObjectsGroup>();

		// All three objects must be present or nothing is wired; a missing weapon owner falls back
		// to the crosshair button.
		if (radioGroup != null && realAimingBtn != null && crosshairAimingBtn != null)
		{
			radioGroup.radioButtonObjects = new[]{realAimingBtn, crosshairAimingBtn};
			if (weaponController != null && weaponController.IsInZoomMode)
			{
				radioGroup.SelectObject(realAimingBtn);
			}
			else
			{
				radioGroup.SelectObject(crosshairAimingBtn);
			}

			realAimingBtn.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
			{
				radioGroup.SelectObject(realAimingBtn);
				SetAiming(true);
			};

			crosshairAimingBtn.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
			{
				radioGroup.SelectObject(crosshairAimingBtn);
				SetAiming(false);
			};
		}
	}

	private void SetAiming(bool real)
	{
	}
}

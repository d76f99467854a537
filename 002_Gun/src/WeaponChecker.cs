/*
 * Gates a map button behind weapon checks. OnEnable disables the UIMapButton, routes clicks to
 * CheckBundledWeapons and caches the PvP sniper challenge mission and its set. Outside the editor,
 * if weapon bundles or PvP maps are not cached, a click asks the player to download them, and the
 * map opens only after both are cached. Otherwise the button is enabled and clicked straight away.
 * CheckEquipedWeapon instead looks for an equipped weapon of itemCategory.
 */
using UnityEngine;
using UnityHelpers;

public class WeaponChecker : MonoBehaviour {
	[SerializeField]
	private GearItem.GearItemCategory itemCategory = GearItem.GearItemCategory.SNIPER_RIFLE;

	private UIButtonDelegate btn;
	private UIMapButton mapButton;

	private ChallengeMission mission;
	private ChallengeMissionSet set;
	private void OnEnable () {
		btn = gameObject.SafeComponent<UIButtonDelegate> ();
        mapButton = GetComponent<UIMapButton>();

        mapButton.IsEnabled = false;
		btn.onClickHandler = CheckBundledWeapons;

		mission = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetPvPSniperChallengeMission ();
		set = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetPvPSniperChallengeMission ().missionSet;
	}

	void CheckEquipedWeapon()
	{
		var weapon = EquipmentManager.Instance.GetSecondaryWeapon ();
		// The secondary slot is checked first, then the primary; weapon ends null only when
		// neither slot matches itemCategory.
		if (weapon.category != itemCategory)
		{
			weapon = EquipmentManager.Instance.GetPrimaryWeapon ();
			if (weapon.category != itemCategory)
			{
				weapon = null;
			}
		}

		if (weapon == null)
		{
			PopupLoader.PopupDelegate<MissionWarningPopup> warningCB = (warning) => {
				// The warning receives mapButton.OnClick as its callback, while the button itself
				// stays disabled.
				warning.Show(MissionWarningPopup.PopupType.cannotPlay_armory, mission, set, mapButton.OnClick);
			};

			PopupLoader.Instance.GetPopup<MissionWarningPopup> (warningCB);
        }
		else
		{
			Debug.Log ("Sniper exist");

			mapButton.IsEnabled = true;
			mapButton.OnClick ();
		}
	}

	void CheckBundledWeapons()
	{
		// This check is skipped in the editor, where the map opens directly.
		if ((!BundleDownloadManager.AreWeaponBundlesCached () || !BundleDownloadManager.ArePvpMapsCached ()) && !Application.isEditor)
		{
			PopupLoader.PopupDelegate<ConfirmRejectMonit> warningCB = (weapon) => 
            {
                weapon.onConfirmClick = (go) =>
                {
                    BundleDownloadManager.Instance.PreloadPvp(() =>
                    {
                        // Both caches are checked again after preloading, so an incomplete
                        // download leaves the button disabled.
                        if (BundleDownloadManager.AreWeaponBundlesCached() && BundleDownloadManager.ArePvpMapsCached ())
                        {
                            mapButton.IsEnabled = true;
                            mapButton.OnClick();
                        }
                    });
                    Gun.SimpleComponents.DownloadProgressBar.StartDownload();
                    
                };
                weapon.Show(Localization.Get("downloadweaponbundleheader", true), Localization.Get("downloadAllWeaponBundlesDesc", true), false);
            };


            PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(warningCB);
        }
        else
        {
			mapButton.IsEnabled = true;
            mapButton.OnClick();
        }
    }
}

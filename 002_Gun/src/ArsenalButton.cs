/*
 * Handles a click that opens the arsenal UI. It first points the back button at "worldView" or
 * "overview", depending on backToMissionMenu. It then picks a weapon using the slot flags or the
 * mission, and sets that weapon's category on the arsenal weapon controller. Finally it shows
 * "arsenalUI" and hides the menu if a menu controller exists.
 */
using UnityEngine;

public class ArsenalButton : UIMapButton
{
    public bool goToTopSlot;
    public bool goToBottomSlot;

    [SerializeField]
    private UIMapButton uiMapButtonBack;
    public bool backToMissionMenu;
    public ChallengeMission mission;

    protected override void Awake()
    {
        // The view name is set before base.Awake runs, so the base initialization already sees it.
        ViewName = "assaultRifleTab";
        base.Awake();
    }

    public override void OnClick()
    {
		NGUITools.PlaySound( UUI.instance.Menu01ButtonSound );
        if (uiMapButtonBack != null)
        {
            if (backToMissionMenu)
            {
                uiMapButtonBack.ViewName = "worldView";
            }
            else
            {
                uiMapButtonBack.ViewName = "overview";
            }
        }

        WeaponItem currentWeapon = null;
        // The bottom-slot flag is checked before the top-slot flag, so when both are set the
        // primary weapon is used.
        if (goToBottomSlot)
        {
			WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
			ViewName = (primaryWeapon == null) ? "assaultRifleTab" : GearItem.GetUIMapNodeFor( primaryWeapon.category );
            EquipmentManager.Instance.itemToShow        = primaryWeapon;
            currentWeapon = primaryWeapon;
        }
        else if (goToTopSlot)
        {
            WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
			ViewName = ( secondaryWeapon == null ) ? "assaultRifleTab" : GearItem.GetUIMapNodeFor( secondaryWeapon.category );
            EquipmentManager.Instance.itemToShow        = EquipmentManager.Instance.GetSecondaryWeapon();
            currentWeapon = secondaryWeapon;
        }
        else if (gameObject.activeInHierarchy)
        {
            // first check recommended power
            int recommendedPower = (mission != null) ? mission.RecommendedWeaponPower : 0;
            WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
            // Sniper missions always take the current sniper rifle, and the power comparison is
            // skipped.
            if ((mission != null) && (mission.missionType == ChallengeMission.Type.sniper))
            {
                currentWeapon = EquipmentManager.Instance.CurrentSniperRifle();

            }
                                                                                      // then check power
            else if ((EquipmentManager.Instance.GetSecondaryWeapon().MaxWeaponPower > recommendedPower && EquipmentManager.Instance.GetSecondaryWeaponPower() >= EquipmentManager.Instance.GetPrimaryWeaponPower())
                       || primaryWeapon == null || primaryWeapon.category == GearItem.GearItemCategory.PISTOL)  // then check if primary weapon - pistol
            {
                // The secondary weapon is chosen when its max power beats the recommended power
                // and its current power is at least the primary's, or when the primary is missing
                // or a pistol. For example, with recommended 50, a secondary max of 60, a
                // secondary power of 40 and a primary power of 35, the secondary is chosen.
                currentWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
            }
            else
            {
                currentWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
            }
        }

        ViewName = "arsenalUI";
		// The category is set only when both the controller and a weapon exist. Otherwise the
		// controller keeps whatever category it last had.
		if ( UUI.instance.GetArsenalWeaponController() != null && currentWeapon != null )
		{
        	UUI.instance.GetArsenalWeaponController().SetCurrentCattegory(currentWeapon.category);
		}
																			// prevent reset of menu item of UUIMenuController
        UIMap.Show("arsenalUI");
		if ( UUIMenuController.instance != null )
		{
			UUIMenuController.instance.HideMenu();
		}
    }
}

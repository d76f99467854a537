/*
 * HUD weapon slot that shows an ammo count and the icon of the item resolved for its slot, dims or
 * restores itself through its UIWidget alpha, and hides itself when the pistol-slot disable event
 * fires. The event is subscribed in Awake and unsubscribed in OnDestroy, so the handler never
 * outlives the object.
 */
using System;
using UnityEngine;

public class GameWeaponSlot : MonoBehaviour 
{
    public struct Events
    {
        public const string DISABLE_PISTOL_SLOT = "GameWeaponSlot.DisablePistolSlot";
    }

	public UILabelExt ammoCounter;
	public GameObject weaponIcons;

    private UIWidget widget;

    void Awake()
    {
        widget = GetComponent<UIWidget>();
        // Every slot instance subscribes; DisablePistolSlot filters by object name.
        Evt.Register(Events.DISABLE_PISTOL_SLOT, DisablePistolSlot);
    }

    void OnDestroy()
    {
        Evt.Unregister(Events.DISABLE_PISTOL_SLOT, DisablePistolSlot);
    }

    public void SetAmmoCounter( int count )
	{
		ammoCounter.text = count.ToString();
	}
	
	// Maps the names to prefabs
	// Ugly since we can't rely on Dictionaries being serialized
	public void SetWeaponIcon( string slot )
	{
		// The key is resolved in order, with later rules overriding earlier ones: the equipped
		// item, then the trial weapon for the "weapon" slot in a weaponTrial mission, then the
		// current sniper rifle for any slot when the mission is sniper or requires a sniper rifle.
		// In a sniper mission, slot "weapon" therefore shows the sniper rifle.
		string itemKey = PersistentDataAccessors.GetEquippedItemInSlot(slot);
		
		if ( slot == "weapon" && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial)
		{
			//if this a weapon trial we want to show trial weapon in slot 1
			itemKey = EquipmentManager.TrialWeapon.itemKey;
		}
		if ( UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper ||
		         UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE)
		{
			itemKey = EquipmentManager.Instance.CurrentSniperRifle().itemKey;
		}
		
		GameObject[] weaponIconsArray = weaponIcons.GetComponent<BehaviorArray>().array;
		
		// Icons are matched by GameObject name, so if no child is named exactly like itemKey,
		// every icon ends up hidden.
		foreach (GameObject item in weaponIconsArray)
		{
			item.SetActive(item.name == itemKey);
		}
		
		// The panel is refreshed after toggling so that the change in active icons is redrawn.
		NGUIHelpers.RefreshPanelForGameObject(weaponIcons);
	}

    public void FadeIn()
    {

        if (widget != null)
        {
            widget.alpha = 1f;
        }
    }

    /// <summary>
    /// Dims the slot to 70% opacity instead of hiding it; FadeIn restores full opacity.
    /// </summary>
    public void FadeOut()
    {
        if (widget != null)
        {
            widget.alpha = 0.7f;
        }
        
    }

    void DisablePistolSlot()
    {
        // Only the slot object named "WeaponBottom" reacts, even though every slot receives the
        // event.
        if (transform != null && transform.name == "WeaponBottom")
        {
            gameObject.SetActive(false);
        }
    }

	
}

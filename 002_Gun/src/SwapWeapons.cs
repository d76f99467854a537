/*
 * Switches between two weapon slots on tap and keeps the active slot's ammo counter in step with
 * the player weapon. Start connects the tap handler except in sniper missions, sets the slot
 * icons, fills the counters from clip capacities and fades out the bottom slot. Update writes the
 * bullet count only when it changes. Each switch swaps the slot fades and rotates this transform
 * between 0 and 90 degrees.
 */
using UnityEngine;
using UnityHelpers;

public class SwapWeapons : MonoBehaviour
{
	private int lastCurrentBullets; 

	/// <summary>
	/// Chooses which slot receives the live counter; it changes only alongside the
	/// playerWeapon.Switch call on each tap.
	/// </summary>
	private bool currentSlotIsTop = true;

	public GameWeaponSlot topSlot;
	public GameWeaponSlot bottomslot;
	public PlayerWeapon playerWeapon;
	public UIButtonDelegate colliderContainer;


	void Start()
	{
		// weapon switching is disabled for the sniper missions
		if(MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.sniper
		   && MonoSingleton<ChallengeBalance>.instance.currentMission.requiredGearItemCategory != GearItem.GearItemCategory.SNIPER_RIFLE)
		{
			colliderContainer.onClickHandler = OnClick;
		}

		topSlot.SetWeaponIcon("weapon");
		bottomslot.SetWeaponIcon("pistol");

		// The top slot is filled from the secondary weapon and the bottom slot from the primary;
		// the bottom slot is skipped when no primary is equipped.
		topSlot.SetAmmoCounter(EquipmentManager.Instance.GetSecondaryWeapon().ClipCapacity);

		WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		if (primaryWeapon != null)
		{
			bottomslot.SetAmmoCounter(primaryWeapon.ClipCapacity);
		}
		bottomslot.FadeOut();
	}

	void Update()
	{
		if(playerWeapon.Initialized)
		{
			if(currentSlotIsTop)
			{
				if(playerWeapon.CurrentWeaponBulletsLeft != lastCurrentBullets)
				{
					topSlot.SetAmmoCounter(playerWeapon.CurrentWeaponBulletsLeft);
				}
			}
			else
			{
				if(playerWeapon.CurrentWeaponBulletsLeft != lastCurrentBullets)
				{
					bottomslot.SetAmmoCounter(playerWeapon.CurrentWeaponBulletsLeft);
				}
			}

			lastCurrentBullets = playerWeapon.CurrentWeaponBulletsLeft;
		}
	}
	
	private void OnClick()
	{
		playerWeapon.Switch();
		HandleWeaponSwitch();
	}

	private void HandleWeaponSwitch()
	{
		if(currentSlotIsTop)
		{
			topSlot.FadeOut();
			bottomslot.FadeIn();
			transform.eulerAngles = new Vector3(0,0,90);
			currentSlotIsTop = false;
		}
		else
		{
			topSlot.FadeIn();
			bottomslot.FadeOut();
			transform.eulerAngles = new Vector3(0,0,0);
			currentSlotIsTop = true;
		}
	}
}

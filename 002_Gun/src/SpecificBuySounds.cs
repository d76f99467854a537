/*
 * Plays a one-shot sound when an item is bought or upgraded, listening to "UserBuyItem" and
 * "UserUpgradeItem" only while enabled. Each handler plays the first of three options that
 * applies: a special clip listed for the item's localized name, then the buy or upgrade clip for
 * WeaponItem instances when that clip is set, then the default clip.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class SpecificBuySounds : MonoBehaviour 
{
	/// <summary>
	/// Paired with specialSoundsClips by index, so the name at index i selects the clip at index i.
	/// </summary>
	public List<string>    specialSoundsGearNames;
	public List<AudioClip> specialSoundsClips;
	public AudioClip weaponBuySound;
	public AudioClip weaponUpgradeSound;
	public AudioClip defaultSound;

	void Start()
	{
	}

	void OnEnable()
	{
		Evt.Register("UserBuyItem",    (EvtDelegate<GearItem, string>)HandleBuy);
		Evt.Register("UserUpgradeItem",(EvtDelegate<GearItem, string, GearItemUpgrade, int>)HandleUpgrade);
	}
	void OnDisable()
	{
		Evt.Unregister("UserBuyItem",    (EvtDelegate<GearItem, string>)HandleBuy);
		Evt.Unregister("UserUpgradeItem",(EvtDelegate<GearItem, string, GearItemUpgrade, int>)HandleUpgrade);
	}

	private void HandleUpgrade(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel)
	{
		if(PlaySpecialSound(item.LocalizedName)) return;

		if(weaponUpgradeSound != null && item is WeaponItem)
		{
			PlaySound(weaponUpgradeSound);
			return;
		}
		
		PlaySound(defaultSound);
	}

	private void HandleBuy(GearItem item, string transactionSource)
	{
		if(PlaySpecialSound(item.LocalizedName)) return;

		if(weaponBuySound != null && item is WeaponItem)
		{
			PlaySound(weaponBuySound);
			return;
		}
		
		PlaySound(defaultSound);
	}

	private bool PlaySpecialSound(string gearName)
	{
		// foundIdx ends as the index of the first matching name, or as the name count when nothing
		// matches. The clip-count check then decides the outcome: for example, 3 names, 2 clips
		// and no match give 3, which is not below 2, so the method returns false.
		int foundIdx = 0;
		foreach(string name in specialSoundsGearNames)
		{
			if(name == gearName) break;
			foundIdx++;
		}
		if(foundIdx < specialSoundsClips.Count)
		{
			PlaySound(specialSoundsClips[foundIdx]);
			return true;
		}

		return false;
	}

	private void PlaySound(AudioClip clip)
	{
		AudioSource audioSource = gameObject.SafeComponent<AudioSource>();
		audioSource.PlayOneShot(clip);
	}
}

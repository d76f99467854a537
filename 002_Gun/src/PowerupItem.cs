/*
 * The base class for timed powerups. The stored duration upgrade index selects both the duration
 * and the use price from upgradesDuration, clamped to its last entry.
 */
using UnityEngine;

public class PowerupItem : GearItem
{	
	const int baseUsePrice = 1;
	const int UsePricePerLevelIncrease = 1;
	
	public GearItemUpgrade[] upgradesDuration;	
	public float duration = 10.0f;	
	public AudioClip powerupSound;
	
	public int GetDurationUpgradeIndex()
	{
		return PersistentDataAccessors.IsItemUpgraded(this, GameConsts.UPGRADE_NAME_DURATION);
	}
	
	public void PlayPowerupSound()
	{
		if (powerupSound != null) NGUITools.PlaySound(powerupSound);
	}
	
	public int GetDurationUpgradesCount()
	{
		return upgradesDuration.Length;
	}
	
	public int UsePrice
	{
		get
		{			
			int durationUpgradeIndex = GetDurationUpgradeIndex();			
			// The use price is 1 plus the clamped index: with 3 upgrades and index 4, this gives 1
			// + 2 = 3.
			return baseUsePrice + Mathf.FloorToInt(Mathf.Clamp(durationUpgradeIndex, 0, upgradesDuration.Length - 1));
		}
	}	
	
	public float Duration
	{
		get
		{
			int durationUpgradeIndex = GetDurationUpgradeIndex();
			// An empty upgrade array falls back to the serialized duration.
			return upgradesDuration.Length <= 0 ? 
				duration : upgradesDuration[Mathf.Clamp(durationUpgradeIndex, 0, upgradesDuration.Length - 1)].theValue;
		}
	}
}

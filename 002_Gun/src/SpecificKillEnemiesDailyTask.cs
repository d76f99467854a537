/*
 * Daily task that counts enemy kills that pass optional filters: a headshot, a weapon category and
 * zoom mode. The constructor stores the filters and picks a description from them. OnEnemyKilled,
 * subscribed to EnemyKilled, checks each enabled filter before counting the kill. The filter
 * values are also part of the progress and claim keys.
 */
using UnityEngine;
using UnityHelpers;

public class SpecificKillEnemiesDailyTask : DailyTask
{
	private bool headshotRequired;

	private bool zoomRequired;

	private bool weaponTypeRequired;

	private GearItem.GearItemCategory weaponType;

	public GearItem.GearItemCategory WeaponType => weaponType;

	public override string CurrentStepPrefsKey
	{
		get
		{
			// Enum and bool values render as their names. For example, id 5, 10 kills,
			// SNIPER_RIFLE, weapon required, headshot required and no zoom give
			// "NoSyncDailyTask_SpecificKillEnemiesDailyTask510SNIPER_RIFLETrueTrueFalse". Tasks
			// with different filters therefore never share progress.
			return "NoSyncDailyTask_" + GetType().Name + base.Id + base.StepsToComplete + weaponType + weaponTypeRequired + headshotRequired + zoomRequired;
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "NoSyncDailyTask_IsClaimed_" + GetType().Name + base.Id + base.StepsToComplete + weaponType + weaponTypeRequired + headshotRequired + zoomRequired;
		}
	}

	public SpecificKillEnemiesDailyTask(int id, TaskReward reward, int enemiesToKill, GearItem.GearItemCategory weaponType, bool weaponTypeRequired, bool headshotRequired, bool zoomRequired) : base(id, reward)
	{
		base.StepsToComplete = enemiesToKill;
		this.headshotRequired = headshotRequired;
		this.zoomRequired = zoomRequired;
		this.weaponTypeRequired = weaponTypeRequired;
		this.weaponType = weaponType;
		// Zoom takes precedence, then headshot, then the weapon category. The headshot branch sets
		// text only for sniper rifles. The shotgun and heavy branches check weaponType even when
		// weaponTypeRequired is false. Any other combination gets no description here.
		if (zoomRequired)
		{
			if (enemiesToKill > 1)
			{
				base.Description = string.Format(Localization.Get("dailyTaskZoomKills"), enemiesToKill);
			}
			else
			{
				base.Description = Localization.Get("dailyTaskZoomKillsSingle");
			}
		}
		else if (headshotRequired)
		{
			if (weaponType == GearItem.GearItemCategory.SNIPER_RIFLE)
			{
				base.Description = string.Format(Localization.Get("dailyTaskSniperHeadshots"), enemiesToKill);
			}
		}
		else if (weaponType == GearItem.GearItemCategory.SHOTGUN)
		{
			base.Description = string.Format(Localization.Get("dailyTaskShotgunKills"), enemiesToKill);
		}
		else if (weaponType == GearItem.GearItemCategory.HEAVY_RIFLE)
		{
			base.Description = string.Format(Localization.Get("dailyTaskHeavyKills"), enemiesToKill);
		}
	}

	public override void RegisterIncrementEvents()
	{
		Evt<WeaponItem, bool>.Register("EnemyKilled", OnEnemyKilled);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<WeaponItem, bool>.Unregister("EnemyKilled", OnEnemyKilled);
	}

	private void OnEnemyKilled(WeaponItem weapon, bool headshot)
	{
		// Filters run in order, and the first one that fails returns without counting the kill.
		if (headshotRequired && !headshot)
		{
			return;
		}
		// A missing weapon fails this check when a weapon type is required.
		if (weaponTypeRequired && ((bool)weapon == false || weapon.category != weaponType))
		{
			return;
		}
		if (zoomRequired)
		{
			// Zoom is read from the player's current weapon at the moment the kill event arrives.
			// A missing manager or weapon counts as not zoomed.
			PlayerManager instance = MonoSingleton<PlayerManager>.instance;
			if ((bool)instance == false || (bool)instance.playerWeapon == false || instance.playerWeapon.IsInZoomMode == false)
			{
				return;
			}
		}
		base.CurrentStep++;
	}
}

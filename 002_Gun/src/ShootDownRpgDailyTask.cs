/*
 * Daily task that counts RPG missiles shot down. It shares PlayerWeapon.projectileDestroyed with
 * the grenade task, and only projectiles tagged "RpgMissle" add a step. A target above one gets a
 * formatted description, and otherwise the singular one is used. Keys combine type name, id and
 * target.
 */
using UnityEngine;

public class ShootDownRpgDailyTask : DailyTask
{
	public ShootDownRpgDailyTask(int id, TaskReward reward, int missilesToDestroy = 1) : base(id, reward)
	{
		base.StepsToComplete = missilesToDestroy;
		if (missilesToDestroy > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskShootDownRpg"), missilesToDestroy);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskShootDownRpgSingle");
		}
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			return "NoSyncDailyTask_" + GetType().Name + base.Id + base.StepsToComplete;
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "NoSyncDailyTask_IsClaimed_" + GetType().Name + base.Id + base.StepsToComplete;
		}
	}

	public override void RegisterIncrementEvents()
	{
		Evt<GameObject>.Register("PlayerWeapon.projectileDestroyed", OnProjectileDestroyed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<GameObject>.Unregister("PlayerWeapon.projectileDestroyed", OnProjectileDestroyed);
	}

	private void OnProjectileDestroyed(GameObject projectile)
	{
		// The tag is compared exactly as written. A projectile tagged any other way does not
		// count.
		if (projectile.tag == "RpgMissle")
		{
			base.CurrentStep++;
		}
	}
}

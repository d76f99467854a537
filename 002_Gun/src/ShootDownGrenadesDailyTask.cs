/*
 * Daily task that counts grenades shot down. It listens to the PlayerWeapon.projectileDestroyed
 * event, which ShootDownRpgDailyTask also uses, so both tasks receive every destroyed projectile
 * and each keeps only its own tag. Progress and claim keys combine the type name, id and target.
 */
using UnityEngine;

public class ShootDownGrenadesDailyTask : DailyTask
{
	public ShootDownGrenadesDailyTask(int id, TaskReward reward, int grenadesToDestroy = 1) : base(id, reward)
	{
		base.StepsToComplete = grenadesToDestroy;
		if (grenadesToDestroy > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskShootDownGrenade"), grenadesToDestroy);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskShootDownGrenadeSingle");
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
		// Projectiles with any other tag are ignored. The event itself carries no projectile type.
		if (projectile.tag == "Grenade")
		{
			base.CurrentStep++;
		}
	}
}

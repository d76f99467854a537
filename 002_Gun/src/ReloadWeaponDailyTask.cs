/// <summary>
/// Daily task that counts weapon reloads. OnBarrelDestroyed is subscribed to
/// PlayerWeapon.WeaponReloaded, so every reload event received while registered adds one step. A
/// target above one uses the formatted description, and otherwise the singular text is used.
/// Progress and claim keys combine the type name, id and reload target.
/// </summary>
public class ReloadWeaponDailyTask : DailyTask
{
	public ReloadWeaponDailyTask(int id, TaskReward reward, int reloadsRequired = 1) : base(id, reward)
	{
		base.StepsToComplete = reloadsRequired;
		if (reloadsRequired > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskReloadWeapon"), reloadsRequired);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskReloadWeaponSingle");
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
		Evt.Register("PlayerWeapon.WeaponReloaded", OnBarrelDestroyed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("PlayerWeapon.WeaponReloaded", OnBarrelDestroyed);
	}

	private void OnBarrelDestroyed()
	{
		base.CurrentStep++;
	}
}

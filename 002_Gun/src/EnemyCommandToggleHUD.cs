/*
 * Flips the HUD between shown and hidden through UIManager and keeps related player state in step.
 * Boosts are paused while the HUD is hidden, and the aim view and weapon visibility events follow
 * the new state. The toggle only happens when more than one scene is loaded; otherwise an error is
 * logged. The command completes either way.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandToggleHUD : EnemyCommand
{
    public EnemyCommandToggleHUD(){}

	public static string CommandName()
	{
		return "ToggleHUD"; 
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}

	public override void StartCommand(Enemy enemy)
    {
		base.StartCommand(enemy);
		if (UnityEngine.SceneManagement.SceneManager.sceneCount > 1)
		{
			bool HUDIsEnabled = UIManager.Instance.IsHUDEnabled();

            if (HUDIsEnabled)
            {
						UIManager.Instance.HideHUD();
            }
            else
            {
				UIManager.Instance.ShowHUD();
            }

			// Uses the state from before the flip: a HUD that was enabled is now hidden, so boosts
			// pause; a HUD that was hidden is now shown, so they resume.
			MonoSingleton<PlayerManager>.instance.boostsArePaused = HUDIsEnabled;

			if(!HUDIsEnabled)
			{
				Evt.Dispatch("enableAimView");
				Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");
			}
			else
			{
				Evt.Dispatch("disableAimView");
				Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandInvisible");
			}
		}
		else
		{
			DDebug.LogError("UI could have not show or hide properly",LogTags.defaultTag);
		}
		isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
public class EnemyCommandToggleHUDHelper :MonoBehaviour
{
	public int		mask				= 0;
}

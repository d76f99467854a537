/*
 * Turns the mission HUD on or off as a scripted enemy command. The HUD panel, the aim view and the
 * player's weapons and hand change together. The player's boosts pause while they are hidden, and
 * the command finishes as soon as it starts.
 */
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Shows or hides the HUD, the aim view and the weapons together; boosts pause while it is hidden.
/// </summary>
[System.Serializable]
public class EnemyCommandShowHideHUD : EnemyCommand
{
    public bool show = true;

    public static string CommandName()
    {
        return "ShowHideHUD";
    }

    /// <summary>
    /// Copies the show flag onto the clone made by the base class, which is expected to be of this
    /// type.
    /// </summary>
    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandShowHideHUD).show = show;
        return other;
    }

    public static void ShowHideHUD(bool show)
    {
        // Without the UI manager nothing changes at all: the aim view, the weapons and the boost
        // pause all stay as they were.
        if (UIManager.Instance == null)
        {
            DDebug.LogError("UI could have not show or hide properly", LogTags.defaultTag);
            return;
        }
        if (show)
        {
            UIManager.Instance.ShowHUD();
            Evt.Dispatch("enableAimView");
            Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");
        }
        else
        {
            UIManager.Instance.HideHUD();
            Evt.Dispatch("disableAimView");
            Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandInvisible");
        }
        if (MonoSingleton<PlayerManager>.exists)
        {
            // Boosts are paused exactly while the HUD is hidden. This step is skipped when no
            // PlayerManager exists.
            MonoSingleton<PlayerManager>.instance.boostsArePaused = !show;
        }
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        ShowHideHUD(show);
        // The command ends in the same step it starts, so FixedUpdate has nothing to do.
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}

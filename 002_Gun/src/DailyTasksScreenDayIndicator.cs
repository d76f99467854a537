/*
 * Drives one day's cell on a daily-tasks screen. It switches among three state panels, shows a
 * clamped progress value as fill, percentage text and a clip offset, sets a localized day label,
 * and shows either a weapon model or a sprite for the reward. SetIcon is virtual so a subclass can
 * place the weapon differently, and the sprite width is captured once and reused.
 */
using UnityEngine;

public class DailyTasksScreenDayIndicator : MonoBehaviour
{
    public enum State { inactive, active, completed }

    public GameObject activePanel;
    public GameObject inactivePanel;
    public GameObject completedPanel;
    public GameObject rewardIcon;
    public GameObject weaponIcon;

    public UIPanel dayProgressMask;

    public UISprite dayProgress;
    public UILabel progressLabel;
    public UILabel progressLabelColored;
    public UILabel dayLabel;

    /// <summary>
    /// Sprite width read the first time a non-weapon icon is set. The value -1 means it has not
    /// been captured yet, so every later sprite icon is sized to that first width.
    /// </summary>
    protected int _iconWidth = -1;

    public void SetState(State state)
    {
        // All three panels are hidden first so that exactly one ends up visible. Any state other
        // than active or inactive, including completed, falls to the default branch.
        activePanel.SetActive(false);
        inactivePanel.SetActive(false);
        completedPanel.SetActive(false);

        switch (state)
        {
            case DailyTasksScreenDayIndicator.State.active:
                activePanel.SetActive(true);
                break;
            case DailyTasksScreenDayIndicator.State.inactive:
                inactivePanel.SetActive(true);
                break;
            default:
                completedPanel.SetActive(true);
                break;
        }
    }

    public void SetDailyProgress(float value)
    {
        // Out-of-range input is clamped, so 1.3 shows 100% and -0.2 shows 0%. Each widget is
        // null-checked, so any of them may be left unassigned.
        value = Mathf.Clamp(value, 0f, 1f);

        if ( dayProgress )
        {
            dayProgress.fillAmount = value;
        }

        // Rounds to a whole percent, so 0.456 becomes 46%.
        var progressValueText = Mathf.Round(value * 100f).ToString() + "%";
        if ( progressLabel )
        {
            progressLabel.text = progressValueText;
        }
        if ( progressLabelColored )
        {
            progressLabelColored.text = progressValueText;
        }

        if ( dayProgressMask )
        {
            // Shifts the mask's clip by its width times the value; a 200-wide mask at 0.25 is
            // offset by 50.
            dayProgressMask.clipOffset = new Vector2(dayProgressMask.width * value, 0f);
        }
    }

    public void SetDayLabel(int dayNr)
    {
        // The number is appended straight after the localized text, with no separator added here.
        dayLabel.text = Localization.Get("day") + dayNr;
    }

    public virtual void SetIcon( string iconName, Color weaponGlowColor = new Color() )
    {
        var iconSprite = rewardIcon.GetComponent<UISprite>();

        if ( VirtualGoodsTaskReward.IsWeaponIcon(iconName) )
        {
            weaponIcon.SetActive(true);
            // Clears the sprite name so only the weapon object shows.
            iconSprite.spriteName = string.Empty;

            var offset = new Vector3(0, 30, 0);
            var weaponOffset = new Vector3(0, 0, 10);
            VirtualGoodsTaskReward.SetWeaponIcon(iconName, weaponIcon, 1.39f, weaponGlowColor, offset, weaponOffset);
        }
        else
        {
            weaponIcon.SetActive(false);

            if ( _iconWidth < 0 )
            {
                _iconWidth = iconSprite.width;
            }

            VirtualGoodsTaskReward.SetSpriteIcon(iconName, iconSprite, _iconWidth);
        }
    }
}

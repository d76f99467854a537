/*
 * Week variant of the day indicator. It reuses the parent's panels and progress logic, adds a
 * setter for the label text, and overrides SetIcon only to place the weapon icon at its own
 * offset.
 */
using UnityEngine;

public class DailyTasksScreenWeekIndicator : DailyTasksScreenDayIndicator
{
    public void SetLebel(string labelText)
    {
        dayLabel.text = labelText;
    }

    public override void SetIcon( string iconName, Color weaponGlowColor = new Color() )
    {
        var iconSprite = rewardIcon.GetComponent<UISprite>();

        if ( VirtualGoodsTaskReward.IsWeaponIcon(iconName) )
        {
            weaponIcon.SetActive(true);
            iconSprite.spriteName = string.Empty;

            // The day cell uses (0, 30, 0) here; every other step matches the base method.
            var offset = new Vector3(-12, -24, 0);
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

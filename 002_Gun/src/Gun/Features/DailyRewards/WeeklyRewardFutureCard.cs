/*
 * Shows a weekly reward card whose day has not been claimed yet. DecodeReward picks a title, an
 * icon resource and an amount from the reward pack. It checks gears first, then skins, then hard
 * currency, then soft currency. It then shows either a rendered weapon preview or a sprite with an
 * amount label. SetReward stores the popup before calling the base method, because both display
 * paths in DecodeReward fire the popup animator's "WeaponLoaded" trigger.
 */
using UnityEngine;
using UnityHelpers;

namespace Gun.Features.DailyRewards
{
    public class WeeklyRewardFutureCard : WeeklyRewardCard
    {
        /// <summary>
        /// _normalReward and _weaponReward are alternate layouts, and DecodeReward activates
        /// exactly one of them.
        /// </summary>
        [SerializeField] GameObject _normalReward;
        [SerializeField] GameObject _weaponReward;
        [SerializeField] UISprite _normalRewardIco;
        [SerializeField] GameObject _weaponIco;
        [SerializeField] UILabel _rewardAmount;

        /// <summary>
        /// Must be non-null by the time DecodeReward runs, since both display branches call
        /// _myPopup.myAnim.SetTrigger.
        /// </summary>
        private WeeklyRewardsPopup _myPopup;

        public override void SetReward(int day, VirtualGoodsPack reward, WeeklyRewardsPopup popup = null,
            System.Action onRewardClaimed = null)
        {
            // Stored before the base call so it is already set if the base path leads into
            // DecodeReward.
            _myPopup = popup;
            base.SetReward(day, reward, popup, onRewardClaimed);
        }

        public override void DecodeReward(VirtualGoodsPack reward)
        {
            string title = string.Empty;
            string resource = string.Empty;
            string amount = string.Empty;
            bool isReward2DIcon = false;
            // Gears take priority over everything else, and only the first gear in the pack is
            // described.
            if (reward.Gears != null && reward.ContainsAnyGears())
            {
                GearItem gear = reward.Gears[0];
                title = Localization.Get("item" + gear.gearName);
                resource = "";
                // Weapons use the raw gearName as the title rather than a localized one. They are
                // marked for the rendered-preview path further down, where the resource string is
                // rebuilt anyway.
                if (gear is WeaponItem)
                {
                    isReward2DIcon = true;
                    title = gear.gearName;
                    WeaponItem weapon = gear as WeaponItem;
                    resource = weapon.itemKey + "#weapon";
                    if (reward.Skins != null && reward.Skins.Length > 0)
                    {
                        WeaponSkin skin = reward.Skins[0];
                    }
                    else
                        resource += weapon.defaultSkinMaterialName;
                }
                else
                {
                    // For non-weapon gear the amount is the number of gears in the pack, so a pack
                    // of 3 gears shows "+3".
                    resource = gear.iconPath;
                    amount = reward.Gears.Length.ToString();
                }
            }
            else if (reward.Skins != null && reward.Skins.Length > 0)
            {
                isReward2DIcon = false;
                WeaponSkin skin = reward.Skins[0];
                amount = string.Empty;
                title = skin.displayName;
                // Without an EquipmentManager the owning weapon cannot be looked up, so the
                // resource stays empty.
                if (EquipmentManager.Instance == null)
                {
                    resource = string.Empty;
                }
                else
                {
                    WeaponItem weapon = EquipmentManager.Instance.GetWeaponForSkin(skin);
                    resource = weapon.itemKey + "#weapon" + skin.inGameMaterialName;
                }
            }
            else if (reward.HardCurrency > 0f)
            {
                isReward2DIcon = false;
                title = Localization.Get("eagles");
                float eagles = reward.HardCurrency;
                amount = eagles.ToString();
                resource = "Case_of_Eagles";
            }
            else if (reward.SoftCurrency > 0f)
            {
                isReward2DIcon = false;

                title = Localization.Get("coins");
                amount = reward.SoftCurrency.ToString();
                resource = "Case_of_Coins";
            }

            // A custom icon path overrides whichever resource the branches above chose.
            if (!string.IsNullOrEmpty(reward.CustomIconPath))
                resource = reward.CustomIconPath;

            // The weapon path rebuilds the resource without the skin suffix. It renders the pack's
            // first skin, or the weapon's default skin if the pack has none. The popup trigger
            // fires only from the completion callback, once the icon has been displayed.
            if (isReward2DIcon)
            {
                _normalReward.SetActive(false);
                _weaponReward.SetActive(true);
                WeaponItem weapon = reward.Gears[0] as WeaponItem;
                resource = weapon.itemKey + "#weapon";
                WeaponSkin skin = weapon.defaultSkin;
                if (reward.Skins != null && reward.Skins.Length > 0)
                    skin = reward.Skins[0];
                var preview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(
                    _weaponIco);
                preview.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 1.75f, 50, null,
                    () => { _myPopup.myAnim.SetTrigger("WeaponLoaded"); });
                // Tilts the preview 30 degrees around the Z axis.
                preview.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
                // Weapon cards show only the upper-cased title, with no amount.
                _rewardAmount.text = title.ToUpper();
            }
            else
            {
                // The sprite path has nothing to wait for, so the trigger fires immediately.
                _myPopup.myAnim.SetTrigger("WeaponLoaded");
                _normalReward.SetActive(true);
                _weaponReward.SetActive(false);
                _normalRewardIco.spriteName = resource;
                // Uses NGUI color tags: amount "500" with title T gives "[F5C401]+500[-] T", where
                // only "+500" is tinted.
                _rewardAmount.text = "[F5C401]+" + amount + "[-] " + title.ToUpper();
            }
        }

        public override void SetOnClickHandler(System.Action onClickHandler)
        {
            // A null handler leaves any previously assigned click handler in place.
            if (onClickHandler == null)
                return;
            // The wrapper is assigned rather than added, so each call replaces the button's
            // previous handler.
            gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () => { onClickHandler(); };
        }

        /// <summary>
        /// Fires the same popup trigger that DecodeReward's display paths fire.
        /// </summary>
        private void ademptionFinished()
        {
            _myPopup.myAnim.SetTrigger("WeaponLoaded");
        }
    }
}

/*
 * Decides at Start whether to show a fullscreen weapon promotion. The offer appears only under
 * four conditions: a periodical promotion with the promo product ID is running, the cooldown since
 * the last showing has passed, the player owns no non-sniper weapon at least as strong as the
 * ak-47 item, and the first boss of the first mission set is unbeaten. The last-shown time is
 * stored under a GetTimeStamp key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityHelpers;

#pragma warning disable 0414

/// <summary>
/// A simple script to remind new players that we have a weapon for them.
/// For the time being, its a promotion AK-47 called Golden AK-47
/// </summary>
public class WeaponReminder : MonoBehaviour
{
    private DateTime _lastPopupVisible
    {
        get
        {
            return GetTimeStamp.GetTimeStampForKey("lastAKPopupVisible");
        }
        set
        {
            GetTimeStamp.SaveTimeStampForKey(value, "lastAKPopupVisible");
        }
    }

    public string _baseProductToOffer = "mobi.galnovia.gunreloaded.goldenak";

    public string _promoProductToOffer = "mobi.galnovia.gunreloaded.goldenakpromo";


    private bool ItsTimeToShow()
    {
        var pastTime = MonoSingleton<GetTimeStamp>.instance.Now.Subtract(_lastPopupVisible);

        // The check uses total minutes: with a cooldown of 60, a last showing 45 minutes ago
        // returns false and one 90 minutes ago returns true.
        return pastTime.TotalMinutes >= UserPreferences.MainPromoWeaponCooldownTime;
    }

    private bool HasBetterWeapon()
    {
        var bestOwnedWeaponBasePower = EquipmentManager.Instance.GetBestOwnedWeaponWithoutSniperRifle().WeaponPower;

        var goldenAk = EquipmentManager.Instance.GetWeaponByItemKey("ak-47");

        // Equal power counts as better, so the offer is skipped when the best weapon matches the
        // ak-47 base power.
        return bestOwnedWeaponBasePower >= goldenAk.weaponBasePower;
    }

    private bool BossDefeated()
    {
        return MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets[0].boss[0].Finished;
    }

    public void Start()
    {
        List<TimePromotionData> promoDatas = PeriodicalPromotions.GetCurrPromos();
        TimePromotionData myPromo = promoDatas.Find((TimePromotionData arg) => arg.promoIAP_ID == "mobi.galnovia.gunreloaded.goldenakpromo");
        if (myPromo != null)
        {

            Debug.LogFormat("====> Seen at {0}, now {1}, diffMins: {2}", _lastPopupVisible, MonoSingleton<GetTimeStamp>.instance.Now,
                            MonoSingleton<GetTimeStamp>.instance.Now.Subtract(_lastPopupVisible).Minutes);
            if (ItsTimeToShow() && !HasBetterWeapon() && !BossDefeated())
            {

                var baseProduct = PMPurchaseController.Instance.GetProductInfoForID(_baseProductToOffer);
                var promoProduct = PMPurchaseController.Instance.GetProductInfoForID(_promoProductToOffer);
                PopupLoader.Instance.GetPopup<FullscreenPromotionPopup>(delegate(FullscreenPromotionPopup onFound)
                {
                    onFound.Show(baseProduct, promoProduct, myPromo.durationSecs);
                    // The time is stored inside the popup callback, so the cooldown starts only
                    // once the popup has been obtained and shown.
                    _lastPopupVisible = MonoSingleton<GetTimeStamp>.instance.Now;
                });
            }
        }
    }
}

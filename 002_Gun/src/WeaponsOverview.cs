/*
 * On each enable, shows the promo cloud with the current percent-off when
 * WeaponArsenalPromoManager reports any promo, and hides it otherwise.
 */
using UnityEngine;

public class WeaponsOverview : MonoBehaviour
{
    [SerializeField]
    private PromoCloud _PromoCloud;

    void OnEnable()
    {
        if (WeaponArsenalPromoManager.IsAnyPromo())
        {
            _PromoCloud.gameObject.SetActive(true);
            _PromoCloud.SetPromo(WeaponArsenalPromoManager.GetPromoPercentOff());
        }
        else
        {
            _PromoCloud.gameObject.SetActive(false);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages a single instance worth of weapon promotion on the weapon Arsenal screen.
/// When set, the weapon and price of the promotion will always stay the same until either:
/// 1) The promotion is cleared
/// 2) The weapon purchased is the promotional weapon
/// </summary>
public class WeaponArsenalPromoManager : MonoBehaviour
{
    
    /// <summary>
    /// Each promo's price percent sits at the same index in _promoWeaponsPricePercent, so both
    /// lists must always be added to and removed from together.
    /// </summary>
    private static List<WeaponItem> _promoWeapons = new List<WeaponItem>();	// Since we can replace the promo with a new one, and revert back to the original - store the history of what the player has seen.
    private static List<int> _promoWeaponsPricePercent = new List<int>();
    /// <summary>
    /// -1 means no promo is active; any other value indexes the promo shown, normally the most
    /// recently added one.
    /// </summary>
    private static int _currPromoIndex = -1;

    private static bool _purchaseEventSet = false;
    /// <summary>
    /// Filled lazily from EquipmentManager on the first already-bought check, then kept current by
    /// OnUserBuyItem.
    /// </summary>
    private static List<GearItem> _boughtWeapons;		// Not cleared when the promos are cleared

    /// <summary>
    /// Sets a weapon for promotion, so that when you view the weapon in the arsenal 
	/// it will appear at a discounted rate. This is a temporary promotion for this
    /// gameplay instance, until the game is quit.
    /// </summary>
    /// <param name="weaponItem"></param>
    /// <param name="pricePercent">The percent of the item's price. Such as 80% of the weapons price = 20% off</param>
    public static void SetWeaponPromo(WeaponItem weaponItem, int pricePercent)
    {
        // If the promo already exists, ignore
        if (_promoWeapons.IndexOf(weaponItem) > -1)
            return;

        // If the price percent is less than 1%, disallow setting the promo
        const int minPricePercent = 1;
        // Range is 1 to 100, so a promo can be 0% to 99% off but never free.
        const int maxPricePercent = 100;
        if (pricePercent < minPricePercent || pricePercent > maxPricePercent)
            return;

        // If we have already bought this weapon, ignore it...
        if (IsWeaponAlreadyBought(weaponItem))
            return;

        // The purchase listener is registered once for the whole game session, even after
        // ClearAllPromos.
        if (!_purchaseEventSet)
        {
            EvtBase<EvtDelegate<GearItem, string>>.Register("UserBuyItem", OnUserBuyItem);
            _purchaseEventSet = true;
        }

        _promoWeapons.Add(weaponItem);
        _promoWeaponsPricePercent.Add(pricePercent);
        // The newest promo becomes the current one; earlier promos stay in the history.
        _currPromoIndex = _promoWeapons.Count - 1;
    }

    /// <summary>
    /// Clears any promos that have been set
    /// </summary>
    public static void ClearAllPromos()
    {
        // New lists replace the old ones, so _boughtWeapons and the purchase listener are left as
        // they are.
        _promoWeapons = new List<WeaponItem>();
        _promoWeaponsPricePercent = new List<int>();
        _currPromoIndex = -1;
    }

    /// <summary>
    /// Gets a value indicating if there are pending promos.
    /// </summary>
    /// <returns>True if there is at least one promo pending. Otherwise, false.</returns>
    public static bool IsAnyPromo()
    {
        return _currPromoIndex > -1;
    }

    /// <summary>
    /// Determines whether or not the specified gear item is the promo or not.
    /// </summary>
    /// <param name="gearItem">The GearItem to check.</param>
    /// <returns>True, if the provided GearItem is the promo, otherwise false.</returns>
    public static bool IsPromoFor(GearItem gearItem)
    {
        if (_currPromoIndex < 0)
            return false;

        WeaponItem promoWeapon = GetPromoWeapon();
        // Matches by itemKey rather than by reference, so a separate GearItem object for the same
        // weapon still counts.
        if (gearItem.itemKey == promoWeapon.itemKey)
            return true;

        return false;
    }

    public static WeaponItem GetPromoWeapon()
    {
        if (_currPromoIndex < 0)
            return null;

        ValidatePromoIndex();
        return _promoWeapons[_currPromoIndex];
    }

    /// <summary>
    /// Gets the promo percent off as an integer in the range of 99% off, to 0% off
    /// </summary>
    public static int GetPromoPercentOff()
    {
        if (_currPromoIndex < 0)
            return 0;

        // Converts a price percent into a discount, e.g. a price percent of 80 returns 20.
        return 100 - GetPromoPricePercent();
    }

    public static int GetPromoPricePercent()
    {
        if (_currPromoIndex < 0)
            return 100;

        ValidatePromoIndex();
        return _promoWeaponsPricePercent[_currPromoIndex];
    }

    private static void ValidatePromoIndex()
    {
        // Keeps the index inside the list if it has gone past the end; with an empty list the
        // clamp yields -1.
        _currPromoIndex = Mathf.Clamp(_currPromoIndex, 0, _promoWeapons.Count - 1);
    }

    private static bool IsWeaponAlreadyBought(WeaponItem weapon)
    {
        if (_boughtWeapons == null)
            _boughtWeapons = EquipmentManager.Instance.GetBoughtWeapons();

        int boughtWeaponCount = _boughtWeapons.Count;
        for (int i = 0; i < boughtWeaponCount; i++)
        {
            if (_boughtWeapons[i].itemKey == weapon.itemKey)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The delegate called whenever the user buys an item.
    /// </summary>
    /// <param name="item">The GearItem the user is buying</param>
    /// <param name="transactionSource">A string indicating where the transaction originated from. Optional.</param>
    private static void OnUserBuyItem(GearItem item, string transactionSource)
    {
        // Non-weapon purchases are ignored.
        WeaponItem purchasedItem = item as WeaponItem;
        if (purchasedItem == null)
            return;

        // This relies on _boughtWeapons having been filled, which SetWeaponPromo does before it
        // registers this handler.
        if (_boughtWeapons.IndexOf(item) < 0)
            _boughtWeapons.Add(item);

        // See if it matches any promos we are storing...
        int foundPromoIndex = _promoWeapons.IndexOf(purchasedItem);
        if (foundPromoIndex > -1)
        {
            _promoWeapons.RemoveAt(foundPromoIndex);
            _promoWeaponsPricePercent.RemoveAt(foundPromoIndex);
            // After buying a promo weapon, the newest remaining promo becomes current; with none
            // left the index goes back to -1.
            _currPromoIndex = _promoWeapons.Count - 1;
        }
    }
}

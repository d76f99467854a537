using System.Collections.Generic;

/// <summary>
/// The weapon shop's price list, read from the gears EquipmentManager holds.
/// </summary>
public class ShopNGUIController
{
    private static ShopNGUIController _weaponShopManager;

    public static ShopNGUIController WeaponShopManager
    {
        get { return _weaponShopManager ?? (_weaponShopManager = new ShopNGUIController()); }
    }

    /// <summary>
    /// One entry per weapon on sale in the arsenal; empty before EquipmentManager exists.
    /// </summary>
    public ItemPrice[] GetPrices()
    {
        List<ItemPrice> prices = new List<ItemPrice>();
        if (EquipmentManager.Instance)
        {
            foreach (GearItem gear in EquipmentManager.Instance.GetAllAvailableGears())
            {
                if (gear is WeaponItem && gear.AvailableInArsenal)
                {
                    prices.Add(new ItemPrice(gear.itemKey, gear.Price, gear.CurrencyTypeIsSoft));
                }
            }
        }
        return prices.ToArray();
    }
}

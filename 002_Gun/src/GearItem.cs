/*
 * A ScriptableObject that describes one purchasable gear item. Its serialized price, currency type
 * and arsenal availability are only defaults. Runtime overrides are stored per itemKey under
 * prefixed keys in PersistentData, ObscuredPrefs or PlayerPrefs, and the getters fall back to the
 * serialized field when no key is stored. Static helpers map a category to a display label and to
 * a UI tab node name.
 */
using UnityEngine;
using Galnovia;

public class GearItem : ScriptableObject
{		
	public bool freeFirstUpgrade;
	public bool consumable;
	public int freeConsumable;
	public int freeUpgradesToDisplay;
	
	public string gearName = "item";
	public string localizedNameKey = string.Empty;
	public GearItemCategory category;
	
	[SerializeField]
	bool currencyTypeIsSoft = true;
	
	[SerializeField]
	int price = 1;
	
	[SerializeField]
	string purchaseControllerID = string.Empty;
	
	public string itemKey = "uniqueItemKey";	
	public string description = string.Empty;
	public string iconPath = string.Empty;	
	
	[SerializeField]
	[Tooltip ("Whether it can be bought in arsenal for gold or eagles")]
	bool availableInArsenal = true;
	
	const string AVAILABLE_IN_ARSENAL_KEY = "GearItem.availableInArsenal";
	public const string PRICE_KEY_PPREFIX = "GearItem.Price.";
	public const string CURRENCY_SOFT_KEY_PPREFIX = "GearItem.CurrencyTypeIsSoft.";

	public bool AvailableInArsenal
	{
		get
		{
			// Reads the stored override for this itemKey and falls back to the serialized
			// availableInArsenal when none exists.
			return PersistentData.GetBool(AVAILABLE_IN_ARSENAL_KEY + itemKey, availableInArsenal);
		}
		set
		{		
			// The getter runs before SetBool, so it still sees the old value and the event fires
			// only on a false-to-true change. Setting true twice dispatches once.
			if (value == true && AvailableInArsenal == false)
				Evt<GearItem>.Dispatch(Events.BECAME_AVAILABLE_IN_ARSENAL, this);
			
			PersistentData.SetBool(AVAILABLE_IN_ARSENAL_KEY + itemKey, value);
		}
	}
	
	public int Price
	{
		get
		{
            // When a purchase controller ID is set, the price comes from that product, and the int
            // cast drops any fractional part.
            if (string.IsNullOrEmpty(this.purchaseControllerID) == false)            
                return (int)PMPurchaseController.Instance.GetProductInfoForID(this.purchaseControllerID).TradableGoods.Price.Value;            
            else
			    return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(PRICE_KEY_PPREFIX + itemKey, price);
		}
		set
		{
			// Writes only the override; the serialized price stays as the fallback until
			// DeletePricePrefs removes the key.
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(PRICE_KEY_PPREFIX + itemKey, value);			
		}
	}
	
	public bool CurrencyTypeIsSoft
	{
		get
		{
			// Stored as 1 or 0; any other stored int reads as false.
			return PlayerPrefs.GetInt(CURRENCY_SOFT_KEY_PPREFIX + itemKey, currencyTypeIsSoft ? 1 : 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(CURRENCY_SOFT_KEY_PPREFIX + itemKey, value ? 1 : 0);
		}
	}

	/// <summary>
	/// Values count up from 0 in declaration order, so inserting a member shifts the ints of every
	/// member after it.
	/// </summary>
	public enum GearItemCategory
	{
		BOOST = 0,
		PISTOL,
		ASSAULT_RIFLE,
		SHOTGUN,
		HEAVY_RIFLE,
		SMG,
		MELEE,
		SNIPER_RIFLE,
		NONE
	};

	public string LocalizedName
	{
		get
		{
			// An empty key skips localization and shows gearName unchanged.
			return (string.IsNullOrEmpty(this.localizedNameKey) == false) ? Localization.Get(this.localizedNameKey) : this.gearName;
		}
	}

	public override string ToString()
	{
		return gearName;
	}
	
	public string GetCategoryName()
	{
		return GetCategoryNameFor(this.category);
	}
	
	public string GetUIMapNode()
	{
		return GetUIMapNodeFor(this.category);
	}
	
	public void DeletePricePrefs()
	{
		// Clears both price and currency overrides, so both getters return the serialized defaults
		// again; arsenal availability is left stored.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey(PRICE_KEY_PPREFIX + itemKey);
		PlayerPrefs.DeleteKey(CURRENCY_SOFT_KEY_PPREFIX + itemKey);
	}
	
	
	public static string GetCategoryNameFor(GearItemCategory category)
	{
		// SNIPER_RIFLE and NONE have no case and get this empty string.
		string result = string.Empty;
		
		switch (category)
		{
		case GearItemCategory.ASSAULT_RIFLE:
		{
			result = "ASSAULT";
			break;
		}
		case GearItemCategory.BOOST:
		{
			result = "BOOST";
			break;
		}
		case GearItemCategory.HEAVY_RIFLE:
		{
			result = "HEAVY RIFLE";
			break;
		}
		case GearItemCategory.PISTOL:
		{
			result = "PISTOL";
			break;
		}
		case GearItemCategory.SHOTGUN:
		{
			result = "SHOTGUN";
			break;
		}
		case GearItemCategory.SMG:
		{
			result = "SMG";
			break;
		}
		case GearItemCategory.MELEE:
		{
			result = "MELEE";
			break;
		}
		}
		
		return result;
	}
	
	
	public static string GetUIMapNodeFor(GearItemCategory category)
	{
		string result  = string.Empty;
		
		switch (category)
		{
		case GearItemCategory.ASSAULT_RIFLE:
		{
			result = "assaultRifleTab";
			break;
		}
		case GearItemCategory.BOOST:
		{
			result = "boostTab";
			break;
		}
		case GearItemCategory.HEAVY_RIFLE:
		{
			result = "heavyRifleTab";
			break;
		}
		case GearItemCategory.PISTOL:
		{
			result = "pistolTab";
			break;
		}
		case GearItemCategory.SHOTGUN:
		{
			result = "shotgunTab";
			break;
		}
		case GearItemCategory.SMG:
		{
			result = "smgTab";
			break;
		}
		case GearItemCategory.SNIPER_RIFLE:
		{
			result = "sniperRifleTab";
			break;
		}
		case GearItemCategory.MELEE:
		{
			// MELEE logs an error and still returns the empty string; NONE returns it silently.
			DDebug.LogError("You are trying to get node name for MELEE gears category which there is none", LogTags.defaultTag);
			break;
		}
		}
		
		return result;
	}
	
	public struct Events
	{
		public const string BECAME_AVAILABLE_IN_ARSENAL = "GearItem.BECAME_AVAILABLE_IN_ARSENAL";
	}
}

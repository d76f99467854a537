using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Galnovia;

[System.Serializable]
public class VirtualGoodsPack
{	
	private const string KEY_BASE = "VGP_";
	
	private const string SOFT_CURRENCY_KEY = "_SC";
	private const string HARD_CURRENCY_KEY = "_HC";
	private const string GEARS_KEY = "_G";
	private const string SKINS_KEY = "_S";
	private const string PACK_NAME_KEY = "_PN";
	private const string CUSTOM_ICON_PATH_KEY = "_CI";
	
	private const string IDS_SEPARATOR = ",";
	
	private const string SPECIAL_OFFER = "_SO";
	private const string BEST_VALUE = "_BV";
	
	[SerializeField]
	string _specialOffer = string.Empty;
	
	/// <summary>
	/// The special offer label to display.
	/// </summary>
	public string SpecialOffer 
	{
		get
		{
			return _specialOffer;
		}
		set
		{
			_specialOffer = value;
		}
	}
	
	[SerializeField]
	string _bestValue = string.Empty;
	
	/// <summary>
	/// The best value label to display.
	/// </summary>
	public string BestValue 
	{
		get
		{
			return _bestValue;
		}
		set
		{
			_bestValue = value;
		}
	}
	
	[SerializeField]
	string _packName = string.Empty;
	
	/// <summary>
	/// If no name has been specified, it returns a description based on the values present in the VG. EG: 500 COINS, a gear name, etc
	/// Otherwise its the set name.
	/// </summary>
	public string PackName
	{
		get
		{
			// Name fallback order: explicit name, first gear, first skin, then the currencies
			// present.
			if (_packName != string.Empty) return _packName;
			
			if (_gears.Length > 0) return _gears[0].LocalizedName;
			
			if (_skins.Length > 0) return _skins[0].displayName;
			
			if (_softCurrency > 0 && _hardCurrency > 0)
				return Localization.Get("coins") + " & " + Localization.Get("eagles") ;
			else if (_hardCurrency > 0)
				return Localization.Get("eagles");
			else if (_softCurrency > 0)
				return Localization.Get("coins");
			
			return string.Empty;
		}
		set
		{
			_packName = value;
			_checksumDirty = true;
		}
	}
	
	[SerializeField]
	string _customIconPath = string.Empty;
	
	/// <summary>
	/// An optional custom icon path to use instead of the default one for the pack.
	/// </summary>
	public string CustomIconPath
	{
		get
		{
			return _customIconPath;
		}
		set
		{
			_customIconPath = value;
		}
	}
	
	[SerializeField]
	float _softCurrency = 0f;
	
	/// <summary>
	/// The amount of coins contained in this pack.
	/// </summary>
	public float SoftCurrency 
	{
		get
		{
			return _softCurrency;
		}
		set
		{
			_softCurrency = value;
			_checksumDirty = true;
		}
	}
	
	[SerializeField]
	float _hardCurrency = 0f;
	
	/// <summary>
	/// The amount of eagles contained in this pack.
	/// </summary>
	public float HardCurrency
	{
		get
		{
			return _hardCurrency;
		}
		set
		{
			_hardCurrency = value;
			_checksumDirty = true;
		}
	}
	
	[SerializeField]
	GearItem[] _gears = new GearItem[0];
	
	/// <summary>
	/// A collection of gears contained within the pack.
	/// </summary>
	public GearItem[] Gears
	{
		get
		{
			return _gears;
		}
		set 
		{
			_gears = value;
			_checksumDirty = true;
		}
	}
	
	[SerializeField]
	WeaponSkin[] _skins = new WeaponSkin[0];
	
	/// <summary>
	/// A collection of skins contained within the pack. Available only if any of the gears access skins.
	/// </summary>
	public WeaponSkin[] Skins
	{
		get
		{
			return _skins;
		}
		set
		{
			_skins = value;
			_checksumDirty = true;
		}
	}

	/// <summary>
	/// Every setter that changes the checksum inputs sets this flag; writing the backing fields
	/// directly does not.
	/// </summary>
	bool _checksumDirty = false;
	string _checksum = string.Empty;
	
	/// <summary>
	/// A key that can be used to identify uniqueness of different VGPs. Used for comparison.
	/// </summary>
	public string Checksum
	{
		get
		{
			// Recomputed lazily. Labels and the icon path are left out, so packs differing only in
			// those share a checksum.
			if (_checksum == string.Empty || _checksumDirty)
			{
				// Values are joined with no separator, so name "a" with 15 coins and name "a1"
				// with 5 coins build the same prefix.
				_checksum = _packName + _softCurrency.ToString() + _hardCurrency.ToString();
				
				for (int i = 0; i < _gears.Length; i++)
					_checksum += _gears[i].itemKey;
				
				for (int i = 0; i < _skins.Length; i++)
					_checksum += _skins[i].uniqueKey;
				
				_checksumDirty = false;
			}
			
			return _checksum;
		}
	}
	
	/// <summary>
	/// Clone this instance.
	/// </summary>
	public VirtualGoodsPack Clone()
	{
		// The gear and skin arrays are shared with the original, and the checksum cache is not
		// copied.
		VirtualGoodsPack result = new VirtualGoodsPack();
		
		result._softCurrency = _softCurrency;
		result._hardCurrency = _hardCurrency;
		result._gears = _gears;
		result._skins = _skins;
		result._specialOffer = _specialOffer;
		result._bestValue = _bestValue;
		result._packName = _packName;
		result._customIconPath = _customIconPath;
		
		return result;
	}
	
	/// <summary>
	/// Compares this VGP with another one to see if they contain the same goods
	/// </summary>
	public bool AreGoodsTheSame(VirtualGoodsPack goodsToCompare)
	{
		if (goodsToCompare == null) return false;
		
		// Compares currencies exactly, as floats.
		if (goodsToCompare.SoftCurrency != SoftCurrency ||
			goodsToCompare.HardCurrency != HardCurrency) return false;
		
		// Gears are matched by itemKey and skins by uniqueKey, both ways and counting copies.
		for (int i = 0; i < Gears.Length; i++)
		{
			GearItem itemToCompare = Gears[i];
			
			bool foundItemInOtherPack = false;
			
			for (int j = 0; j < goodsToCompare.Gears.Length; j++)
			{
				if (itemToCompare.itemKey == goodsToCompare.Gears[j].itemKey)
				{
					foundItemInOtherPack = true;
					break;
				}
			}
			
			if (foundItemInOtherPack == false)
				return false;
		}
		
		if (!Gears.Select(g => g.itemKey).OrderBy(k => k, System.StringComparer.Ordinal).SequenceEqual(
			goodsToCompare.Gears.Select(g => g.itemKey).OrderBy(k => k, System.StringComparer.Ordinal))) return false;
		
		if (!Skins.Select(s => s.uniqueKey).OrderBy(k => k, System.StringComparer.Ordinal).SequenceEqual(
			goodsToCompare.Skins.Select(s => s.uniqueKey).OrderBy(k => k, System.StringComparer.Ordinal))) return false;
		
		return true;
	}
	
	/// <summary>
	/// Removes a virtual goods save
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static void RemoveSave(string key)
	{
		key = KEY_BASE + key;
		
		// The root key marks that a save exists; without it nothing is deleted, even stray
		// sub-keys.
		if (Galnovia.PersistentData.HasKey(key))
		{
			PersistentData.DeleteKey(key);
			PersistentData.DeleteKey(key + SOFT_CURRENCY_KEY);
			PersistentData.DeleteKey(key + HARD_CURRENCY_KEY);
			PersistentData.DeleteKey(key + GEARS_KEY);
			PersistentData.DeleteKey(key + SKINS_KEY);
			PersistentData.DeleteKey(key + PACK_NAME_KEY);
			PersistentData.DeleteKey(key + CUSTOM_ICON_PATH_KEY);
			
			PersistentData.Save();
		}
	}
	
	public static void Save(VirtualGoodsPack goods, string key)
	{			
		if (goods == null)
		{
			DDebug.LogError("Attempt to save null virtual goods pack with key : " + key, LogTags.defaultTag);
			return;
		}
		
		// Removes any old save first, so fields left out below do not keep old values.
		if (Galnovia.PersistentData.HasKey(KEY_BASE + key))
			RemoveSave(key);
	
		key = KEY_BASE + key;
		
		// The root key stores itself; only its presence matters to LoadSaved.
		PersistentData.SetString(key, key);
		
		// Zero or negative amounts are not written and load back as the default.
		if (goods._softCurrency > 0) 
			PersistentData.SetFloat(key + SOFT_CURRENCY_KEY, goods._softCurrency);
		
		if (goods._hardCurrency > 0) 
			PersistentData.SetFloat(key + HARD_CURRENCY_KEY, goods._hardCurrency);
		
		if (goods._packName != string.Empty)
			PersistentData.SetString(key + PACK_NAME_KEY, goods._packName);
		
		if (goods._customIconPath != string.Empty)
			PersistentData.SetString(key + CUSTOM_ICON_PATH_KEY, goods._customIconPath);
		
		string idsInASingleString = string.Empty;
	
		if (goods._gears.Length > 0)
		{
			for (int i = 0; i < goods._gears.Length; i++)
				idsInASingleString += ((i > 0) ? IDS_SEPARATOR : string.Empty) + goods._gears[i].itemKey;
				
			PersistentData.SetString(key + GEARS_KEY, idsInASingleString);
		}		

		idsInASingleString = string.Empty;
		
		if (goods._skins.Length > 0)
		{
			for (int i = 0; i < goods._skins.Length; i++)
				idsInASingleString += ((i > 0) ? IDS_SEPARATOR : string.Empty) + goods._skins[i].uniqueKey;
				
			PersistentData.SetString(key + SKINS_KEY, idsInASingleString);
		}
			
		PersistentData.Save();
	}
	
	/// <summary>
	/// Tries to load a saved virtual goods pack. Null if no save found.
	/// </summary>
	/// <returns>
	/// VirtualGoodsPack or null if no save found.
	/// </returns>
	public static VirtualGoodsPack LoadSaved(string key)
	{
		key = KEY_BASE + key;
		
		// Returns null only when there is no root key; missing sub-keys load as defaults.
		if (Galnovia.PersistentData.HasKey(key) == false)
			return null;
		
		VirtualGoodsPack result = new VirtualGoodsPack();
		
		result._softCurrency = Galnovia.PersistentData.GetFloat(key + SOFT_CURRENCY_KEY);
		result._hardCurrency = Galnovia.PersistentData.GetFloat(key + HARD_CURRENCY_KEY);
		result._packName = Galnovia.PersistentData.GetString(key + PACK_NAME_KEY);
		result._customIconPath = Galnovia.PersistentData.GetString(key + CUSTOM_ICON_PATH_KEY);
		
		string gearsIDs = Galnovia.PersistentData.GetString(key + GEARS_KEY);
		string skinsIDs = Galnovia.PersistentData.GetString(key + SKINS_KEY);
		
		List<string> gearIDList = (gearsIDs != string.Empty) ? 
		                            new List<string>(gearsIDs.Split(new string[] {IDS_SEPARATOR}, System.StringSplitOptions.RemoveEmptyEntries)) : new List<string>();
		                          
		List<string> skinIDList = (skinsIDs != string.Empty) ? 
		                            new List<string>(skinsIDs.Split(new string[] {IDS_SEPARATOR}, System.StringSplitOptions.RemoveEmptyEntries)) : new List<string>();
		
		bool hadSkinsInList = skinIDList.Count > 0;
		
		List<GearItem> gearResults = new List<GearItem>();
		List<WeaponSkin> skinResults = new List<WeaponSkin>();
		
		// Keys resolve only against EquipmentManager's current gears; without it the pack loads
		// with currencies and name only.
		if (gearIDList.Count > 0 || hadSkinsInList)
		{
			if (EquipmentManager.Instance)
			{
				List<GearItem> gearPool = EquipmentManager.Instance.GetAllAvailableGears();
				int ga = gearPool.Count;
				
				for (int i = 0; i < ga; i++)
				{
					GearItem currentGear = gearPool[i];
					
					// Each pool gear is added once per saved copy, so "a,a" loads as two copies.
					int copies = gearIDList.FindAll(id => id == currentGear.itemKey).Count;
					for (int c = 0; c < copies; c++)
						gearResults.Add(currentGear);
					
					// Skins are found only through WeaponItem.availableSkins; skins of other gears
					// are not found.
					if (hadSkinsInList == true && currentGear is WeaponItem)
					{
						WeaponItem wi = (currentGear as WeaponItem);
						
						for (int sI = 0; sI < wi.availableSkins.Length; sI++)
						{
							if (skinIDList.Contains(wi.availableSkins[sI].uniqueKey))
								skinResults.Add(wi.availableSkins[sI]);
						}
					}
				}
				
				// More results than saved keys means the pool holds repeated itemKeys; extras are
				// dropped, iterating backwards so RemoveAt keeps indices valid.
				if (gearIDList.Count < gearResults.Count)
				{
					for (int i = gearResults.Count - 1; i > -1; i--)
					{
						if (gearIDList.Contains(gearResults[i].itemKey))
							gearIDList.Remove(gearResults[i].itemKey);
						else
						{
							DDebug.LogError("There are gears of same itemKey : \"" + gearResults[i].itemKey + "\" in gear collection", LogTags.defaultTag);
							gearResults.RemoveAt(i);
						}
					}
				}
  				else if (gearIDList.Count > gearResults.Count)
				{
					for (int i = 0; i < gearIDList.Count; i++)
					{
						bool foundIt = false;
						
						for (int rI = 0; rI < gearResults.Count; rI++)
						{
							if (gearResults[rI].itemKey == gearIDList[i])
							{
								foundIt = true;
								break;
							}
						}
						
						if (foundIt == false) DDebug.LogError("Saved gear \"" + gearIDList[i] + "\" couldnt be found any more", LogTags.defaultTag);
					}
				}
				
				// Same reconciliation for skins, by uniqueKey.
				if (skinIDList.Count < skinResults.Count)
				{
					for (int i = skinResults.Count - 1; i > -1; i--)
					{
						if (skinIDList.Contains(skinResults[i].uniqueKey))
							skinIDList.Remove(skinResults[i].uniqueKey);
						else
						{
							DDebug.LogError("There are skins of same uniqueKey : \"" + skinResults[i].uniqueKey + "\" in gear collection", LogTags.defaultTag);
							skinResults.RemoveAt(i);
						}
					}
				}
  				else if (skinIDList.Count > skinResults.Count)
				{
					for (int i = 0; i < skinIDList.Count; i++)
					{
						bool foundIt = false;
						
						for (int rI = 0; rI < skinResults.Count; rI++)
						{
							if (skinResults[rI].uniqueKey == skinIDList[i])
							{
								foundIt = true;
								break;
							}
						}
						
						if (foundIt == false) DDebug.LogError("Saved skin \"" + skinIDList[i] + "\" couldnt be found any more", LogTags.defaultTag);
					}
				}
			}
			else
			{
				DDebug.LogError("Attempt to load saved gears but EquipmentManager is not initialized yet", LogTags.defaultTag);
			}
		}
				
		// Keeps the empty default array when nothing resolved, so _gears is never null after load.
		if (gearResults.Count > 0)
			result._gears = gearResults.ToArray();
		if (hadSkinsInList && skinResults.Count > 0)
			result._skins = skinResults.ToArray();
		
		return result;
	}

	/// <summary>
	/// For each item in the gears array, it checks if it matches the same itemKey as the GearItem given
	/// </summary>
	public bool Contains(GearItem gear)
	{		
		// Throws if gear or any entry is null.
		foreach (GearItem item in _gears)	
		{
			if (item.itemKey == gear.itemKey)
				return true;
		}			
		
		return false;		
	}
	
	/// <summary>
	/// Whether all the fields are their default value, meaning there is nothing contained in this pack.
	/// Checks to see if there are no nulls in the arrays, also.
	/// </summary>
	public bool IsEmpty()
	{
		// Only a positive amount counts as content.
		if (_softCurrency > 0)
			return false;

		if (_hardCurrency > 0)
			return false;

		// Only the first entry is checked for null; a later non-null entry behind a null first one
		// reads as empty.
		if (_gears != null && _gears.Length > 0 && _gears[0] != null)
			return false;

		if (_skins != null && _skins.Length > 0 && _skins[0] != null)
			return false;

		return true;
	}
	
	/// <summary>
	/// adds a gear to the list or several gears when numItems is greater than 1.
	/// </summary>
	/// <param name='item'>
	/// The gear to add.
	/// </param>
	/// <param name='numItems'>
	/// How many of this gear to add.
	/// </param>
	public void AddGear(GearItem item, int numItems = 1)
	{
		// Recursive, one element per call; numItems of zero or less still adds one copy.
		if (_gears == null)
			_gears = new GearItem[] { item };
		
		else _gears = _gears.Concat(new GearItem[] { item }).ToArray();
		
		_checksumDirty = true;
		
		// Each call copies the whole array, so adding n items costs O(n²).
		if (numItems - 1 > 0)
			AddGear(item, numItems - 1);
	}
	
	/// <summary>
	/// adds a skin to the list or several skins when numItems is greater than 1.
	/// </summary>
	/// <param name='item'>
	/// The skin to add.
	/// </param>
	/// <param name='numItems'>
	/// How many of this skin to add.
	/// </param>
	public void AddSkin(WeaponSkin item, int numItems = 1)
	{
		if (_skins == null)
			_skins = new WeaponSkin[] { item };
		
		else 
			_skins = _skins.Concat(new WeaponSkin[] { item }).ToArray();
		
		_checksumDirty = true;
		
		if (numItems - 1 > 0)
			AddSkin(item, numItems - 1);
	}
	
	public void MergeGoodsFrom(VirtualGoodsPack goods)
	{
		// Positive amounts only; setters mark the checksum dirty.
		if (goods._softCurrency > 0) 
			SoftCurrency += goods._softCurrency;
		
		if (goods._hardCurrency > 0) 
			HardCurrency += goods._hardCurrency;

		// Throws if the source arrays are null.
		if (goods._gears.Length > 0)
		{
			for (int i = 0; i < goods._gears.Length; i++)						
				AddGear(goods._gears[i]);					
		}

		if (goods._skins.Length > 0)
		{
			for (int i = 0; i < goods._skins.Length; i++)						
				AddSkin(goods._skins[i]);							
		}
	}
	
	/// <summary>
	/// Gets the counted gears. Example of result:
	///
	/// Gear         |   Num. Copies
	/// =======================
	/// Drone        |   2 copies
	/// Personal     |   3 copies
	/// Kevlar       |   1 copy
	/// </summary>
	public Dictionary<GearItem, int> GetCountedGears()
	{
		// Keys are item references, so two assets with the same itemKey count separately.
		Dictionary<GearItem, int> result = new Dictionary<GearItem, int>();
		
		foreach (GearItem item in _gears)
		{
			if (result.ContainsKey(item))
				result[item]++;
			
			else
				result[item] = 1;
		}
		
		return result;
	}
	
	/// <summary>
	/// Whether there are any gear in this pack.
	/// </summary>
	public bool ContainsAnyGears()
	{
		if (_gears == null || _gears.Length == 0)
			return false;
		
		// Returns true at the first non-null entry; null entries before it are logged.
		foreach (GearItem item in _gears)
		{
			if (item == null)
				DDebug.LogError("Null gear inside Virtual Goods Pack", LogTags.defaultTag);
			
			else return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Whether there are any skins in this pack.
	/// </summary>
	public bool ContainsAnySkins()
	{
		if (_skins == null || _skins.Length == 0)
			return false;
		
		foreach (WeaponSkin item in _skins)
		{
			if (item == null)
				DDebug.LogError("Null gear inside Virtual Goods Pack", LogTags.defaultTag);
			
			else return true;
		}
		
		return false;
	}
	
	public bool ContainsOnlyVirtualCurrencies()
	{
		// True only with no non-null gear or skin and a positive currency amount.
		if (ContainsAnyGears() || ContainsAnySkins())
			return false;
			
		if (_softCurrency > 0 || _hardCurrency > 0)
			return true;
		
		return false;
	}
}

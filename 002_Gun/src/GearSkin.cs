/*
 * Data for a purchasable skin. A skin counts as country-based only when countryISOCode is
 * non-empty.
 */
using UnityEngine;

[System.Serializable]
public class GearSkin : ScriptableObject
{  
	public int Price = 0;    
    public string uniqueKey = string.Empty;
    public string displayName = "a skin";
    public bool CurrencyTypeIsSoft = true;
    public string iconTextureName = string.Empty;
    public string inGameMaterialName = "materialName";	
	public string countryISOCode = string.Empty;
	
	public bool IsCountryBased()
	{
		return !string.IsNullOrEmpty(countryISOCode);
	}
}

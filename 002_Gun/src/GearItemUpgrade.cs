/*
 * Data for one upgrade step. Price is the serialized price times PriceCoefficient, truncated: for
 * example, 5 × 1.5 gives 7.
 */
using UnityEngine;

public class GearItemUpgrade : ScriptableObject
{		
    public float theValue = 0;
    public int powerIncrease = 0;
	public bool currencyTypeIsSoft = true;
	
	[SerializeField]
	int price = 1;
	
	/// <summary>
	/// Private and not marked SerializeField, so Unity does not save it and it starts at 1.
	/// </summary>
	float _priceCoefficient = 1.0f;
	
	public float PriceCoefficient
	{
		get
		{
			return _priceCoefficient;
		}
		set
		{
			_priceCoefficient = value;
		}
	}
	
	public int Price
	{
		get
		{
			return (int) (price * PriceCoefficient);
		}
		set
		{
			price = value;
		}
	}
}

/*
 * Keeps gathered soft currency, hard currency, medkits, grenades and adrenalines as integer totals
 * under "piggyBank." keys. Totals are read in encrypted track mode. Setters do not store what they
 * are given: soft currency keeps only a percentage of each increase, while hard currency and
 * boosts are written only on a random roll. Writing zero always stores zero.
 */
using UnityEngine; 
using Galnovia; 

public class PiggyBank  {
	
	private const string PIGGY_BANK_PREFIX = "piggyBank.";
	private const string SOFT_CURRENCY_GATHERED_KEY = "piggyBank.softCurrencyGathered";
	private const string HARD_CURRENCY_GATHERED_KEY = "piggyBank.hardCurrencyGathered";
	private const string MEDKITS_GATHERED_KEY = "piggyBank.medkitsGathered";
	private const string GRENADES_GATHERED_KEY = "piggyBank.grenadesGathered";
	private const string ADRENALINES_GATHERED_KEY = "piggyBank.adrenalinesGathered";
	
	public PiggyBank() {
	}
	
	
	public static int SoftCurrencyGathered {
		get { return PersistentData.GetInt(SOFT_CURRENCY_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted); }
		set { 
			if( value == 0 ) {
				PersistentData.SetInt( SOFT_CURRENCY_GATHERED_KEY, value, true );
			}
			else {
				// value minus delta equals the stored total, so only the increase is scaled.
				// Example: stored 100, new 150 and CoinsPercentage 0.2 store min(100 + 10,
				// MaxCoinsPiggyBank).
				int delta = value - PersistentData.GetInt( SOFT_CURRENCY_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted );
				PersistentData.SetInt( SOFT_CURRENCY_GATHERED_KEY, Mathf.Min( value-delta + Mathf.FloorToInt( delta*UserPreferences.CoinsPercentage ), UserPreferences.MaxCoinsPiggyBank ), true ); 
			}
		}
	}

	
	public static int HardCurrencyGathered {
		get { return PersistentData.GetInt(HARD_CURRENCY_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted); }
		set { 
			if( value == 0 ) {
				PersistentData.SetInt( HARD_CURRENCY_GATHERED_KEY, value, true );
			}
			else {			
				// When the roll fails, the new total is dropped and the stored one stays. On
				// success, the whole value is stored, capped, not just its increase.
				if( Random.value < UserPreferences.EaglesAddChance ) {
					PersistentData.SetInt( HARD_CURRENCY_GATHERED_KEY, Mathf.Min( value, UserPreferences.MaxEaglesPiggyBank ), true );
				}
			}
		}
	}
	
	public static int MedkitsGathered {
		get { return PersistentData.GetInt(MEDKITS_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted); }
		set { 
			if( value == 0 ) {
				PersistentData.SetInt( MEDKITS_GATHERED_KEY, value, true );
			}
			else {						
				// Medkits, grenades and adrenalines share BoostsAddChance and MaxBoostsPiggyBank,
				// but each setter makes its own roll.
				if( Random.value < UserPreferences.BoostsAddChance ) {
					PersistentData.SetInt( MEDKITS_GATHERED_KEY, Mathf.Min( value, UserPreferences.MaxBoostsPiggyBank ), true );
				}
			}
		}
	}
	
	public static int GrenadesGathered {
		get { return PersistentData.GetInt(GRENADES_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted); }
		set { 
			if( value == 0 ) {
				PersistentData.SetInt( GRENADES_GATHERED_KEY, value, true );
			}
			else {						
				if( Random.value < UserPreferences.BoostsAddChance ) {
					PersistentData.SetInt( GRENADES_GATHERED_KEY, Mathf.Min( value, UserPreferences.MaxBoostsPiggyBank ), true );
				}
			}
		}
	}
	
	public static int AdrenalinesGathered {
		get { return PersistentData.GetInt(ADRENALINES_GATHERED_KEY, 0, PersistentData.StartTrackMode.encrypted); }
		set { 
			if( value == 0 ) {
				PersistentData.SetInt( ADRENALINES_GATHERED_KEY, value, true );
			}
			else {						
				if( Random.value < UserPreferences.BoostsAddChance ) {
					PersistentData.SetInt( ADRENALINES_GATHERED_KEY, Mathf.Min( value, UserPreferences.MaxBoostsPiggyBank ), true );
				}
			}
		}
	}

	/// <summary>
	/// Zero skips the percentage and chance logic in every setter, so emptying always resets all
	/// five totals.
	/// </summary>
	public static void EmptyPiggyBank() {
		SoftCurrencyGathered 	= 0;
		HardCurrencyGathered 	= 0;
		MedkitsGathered 		= 0;
		GrenadesGathered 		= 0;
		AdrenalinesGathered 	= 0;
	}
}

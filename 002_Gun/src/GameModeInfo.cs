/*
 * Fills a ConfirmMonit popup that describes a challenge mission type. SetGameModeInfo first hides
 * all four mode icons and then, for the given type, shows one icon and sets the localized title,
 * message and difficulty text, plus a coin count. SetCoins shows that many coin objects from the
 * start of the _Coins array.
 */
using UnityEngine;

using UnityHelpers;

public class GameModeInfo : ConfirmMonit
{
	[SerializeField] UILabel _DifficultyLabel;

	[SerializeField] UITexture _BossIcon;
	[SerializeField] UITexture _SniperIcon;
	[SerializeField] UITexture _SpecOpIcon;
	[SerializeField] UITexture _SurvivalIcon;
	
	[SerializeField] GameObject[] _Coins;	
	
	public void SetGameModeInfo( ChallengeMission.Type type )
	{
		// All icons are hidden first so that only the one chosen below is left active, even when
		// the popup is reused for a different type.
		_BossIcon.gameObject.SetActive(false);
		_SniperIcon.gameObject.SetActive(false);
		_SpecOpIcon.gameObject.SetActive(false);
		_SurvivalIcon.gameObject.SetActive(false);
		
		switch (type)
		{
		case ChallengeMission.Type.survival:					
			_SurvivalIcon.gameObject.SetActive(true);		
			SetMessage(Localization.Get("survivalInfoMessage", true));
			SetTitle(Localization.Get("survivalInfoTitle", true));
			_DifficultyLabel.text = Localization.Get ("diffIncreasing", true);
			SetCoins(3);	
			break;
		case ChallengeMission.Type.specOp:					
			_SpecOpIcon.gameObject.SetActive(true);		
			SetMessage(Localization.Get("specInfoMessage", true));
			SetTitle(Localization.Get("specInfoTitle", true));
			_DifficultyLabel.text = Localization.Get ("diffMedium", true);
			SetCoins(4);
			break;
		case ChallengeMission.Type.boss:
			_BossIcon.gameObject.SetActive(true);		
			SetMessage(Localization.Get("bossInfoMessage", true));
			SetTitle(Localization.Get("bossInfoTitle", true));
			_DifficultyLabel.text = Localization.Get ("diffHard", true);
			SetCoins(5);
			break;
		case ChallengeMission.Type.sniper:				
			_SniperIcon.gameObject.SetActive(true);		
			SetMessage(Localization.Get("sniperInfoMessage", true));
			SetTitle(Localization.Get("sniperInfoTitle", true));
			_DifficultyLabel.text = Localization.Get ("diffEasy", true);
			SetCoins(3);
			break;
		default:
			// Any other type, for example weaponTrial, throws here after the icons have already
			// been hidden, and no text is updated.
			throw new System.ArgumentOutOfRangeException("type", type, null);
		}
	}
	
	/// <summary>
	/// Activates the first howMany entries and hides the rest; with five coins and howMany 3,
	/// indices 0 to 2 show and 3 to 4 hide. A count of zero or less hides them all, and a count
	/// above the array length shows them all.
	/// </summary>
	public void SetCoins( int howMany )
	{
		for (int i = 0; i < _Coins.Length; ++i)
		{
			GameObject coin = _Coins[i];
			coin.SetActive(i < howMany);
		}
	}
	
}

/*
 * Offers one hard-currency unit for watching a rewarded video advert. ShowAdvertToGetEagles gets
 * an AdvertPopup from PopupLoader; the first callback passed to Show adds 1 to
 * UserPreferences.HardCurrency, dispatches an analytics bonus event and shows a localized
 * confirmation popup. The third callback, or a null Adverts.instance, shows a localized no-ad
 * popup instead.
 */
using UnityEngine;

public class FreeEaglesExecutor : MonoBehaviour
{
	public const float EAGLES_FOR_ADVERT = 1f;

	#region Actions cache
	static private PopupLoader.PopupDelegate<ConfirmMonit> RewardGranted;
	static private PopupLoader.PopupDelegate<ConfirmMonit> RewardedAddsNotAvailable;
	#endregion
	

	public void ShowAdvertToGetEagles()
	{
		if (Adverts.instance == null)
		{
			OnRewardedAddsNotAvailable();
			return;
		}

		PopupLoader.PopupDelegate<AdvertPopup> action = delegate(AdvertPopup advert)
		{
			advert.Show(
				Adverts.Type.rewarded,
				"<AD_UNIT_ID>",
				() => 
				{
					UserPreferences.HardCurrency += 1;
					Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "eaglesForVideoBonus", 0, (int)EAGLES_FOR_ADVERT);
					OnRewardGranted();
				},
				() => 
				{
					SetFreeEagles();
				},
				() => 
				{
					OnRewardedAddsNotAvailable();
					SetFreeEagles();
				},
				true
			);
		};
		PopupLoader.Instance.GetPopup<AdvertPopup>(action);
	}

	void OnRewardGranted()
	{
		// The confirmation delegate is built on first use and kept in a static field, so every
		// instance reuses it; it captures no instance state.
		if (RewardGranted == null)
		{
			RewardGranted = delegate(ConfirmMonit confirmMonit)
			{
				confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), string.Format(Localization.Get("VideoAdPopupRewardEagles"), EAGLES_FOR_ADVERT.ToString()), true);
			};
		}
		PopupLoader.Instance.GetPopup<ConfirmMonit>(RewardGranted );
	}
	
	void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> action = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoAd"), true);
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(action);
	}

	void SetFreeEagles()
	{
	}
}

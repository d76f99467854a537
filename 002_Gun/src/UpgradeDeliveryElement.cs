/*
 * Shows the countdown and the eagle price for skipping an item upgrade's delivery, identified by
 * item and stateName. SetItem supplies the values every other method reads and chooses between the
 * paid and free skip buttons. While the element is enabled, LabelUpdate refreshes the labels every
 * 0.3 s. A rewarded advert shortens the remaining wait through PersistentDataAccessors. Once the
 * countdown reaches zero while delivery is still pending, Safeguard completes the upgrade.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UpgradeDeliveryElement : MonoBehaviour
{
	/// <summary>
	/// Seconds between label refreshes; Safeguard also uses it as its overdue threshold.
	/// </summary>
	private const float refreshRate = 0.3f;
	
	[SerializeField]
	private Text deliveryPrice;
	[SerializeField]
	private Text deliveryTime;
	[SerializeField]
	private GameObject SkipNowForEaglesButton;
	[SerializeField]
	private GameObject SkipNowForFreeButton;
	[SerializeField]
	private GameObject FastDeliveryButton;

	public GearItem item;
	public string stateName;
	
	private long timeLeft = -1;
	
	/// <summary>
	/// -1 means no price has been computed yet; GetInstantDeliveryPrice caches the value here.
	/// </summary>
	private int instantDeliveryPrice = -1;
    
    #region Actions cach
	
	private static PopupLoader.PopupDelegate<ConfirmMonit> RewardGranted;
	private static PopupLoader.PopupDelegate<ConfirmMonit> RewardedAddsNotAvailable;
	
	#endregion
    
    protected void Start()
    {
    }
	
	public void SetItem(GearItem item, string stateName)
    {
		
        this.item = item;
        this.stateName = stateName;
		
		int state = PersistentDataAccessors.IsItemUpgraded(item, stateName);
		
		// Only a first upgrade, state 0, of an item that allows a free first upgrade shows the
		// free button.
		bool freeUpgrade = item.freeFirstUpgrade && state == 0;
		SkipNowForEaglesButton.SetActive(!freeUpgrade);
		SkipNowForFreeButton.SetActive(freeUpgrade);

		FastDeliveryButton.SetActive(false);
    }
	
	/// <summary>
	/// Refreshes once at once so that the labels are right before the first repeat fires.
	/// </summary>
	void OnEnable()
	{
		LabelUpdate();
		InvokeRepeating("LabelUpdate", refreshRate, refreshRate);
	}
	
	void OnDestroy ()
    {
        CancelInvoke( "LabelUpdate");
    }
	
	void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> action = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("VideoAdFasterDeliveryPopupHeader"), Localization.Get("VideoAdPopupNoAd"), true);
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(action);
	}

	/// <summary>
	/// The first callback passed to Show shortens the delivery and reports analytics; the third
	/// callback, like a missing Adverts.instance, only shows the no-ad popup.
	/// </summary>
	public void FasterDeliveryButtonClicked()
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
					AddComplited();
					Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "fasterDeliveryForVideoBonus", 0, 0);
				},
				null,
				() => 
				{
					OnRewardedAddsNotAvailable();
				},
				true
			);
		};
		PopupLoader.Instance.GetPopup<AdvertPopup>(action);
	}

	/// <summary>
	/// Hides the fast-delivery button, applies the time reduction and shows a confirmation popup;
	/// the parameters are not read.
	/// </summary>
	void AddComplited(string name=" ", int soft = 0, int hard = 0)
	{
		FastDeliveryButton.SetActive(false);
		PersistentDataAccessors.DivideCurrentTimeUntilUpgradeDelivery(item, stateName);
		
		PopupLoader.PopupDelegate<ConfirmMonit> action = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("VideoAdFasterDeliveryPopupHeader"), string.Format(Localization.Get("VideoAdFasterDeliveryPopupText"), " "), true);
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(action);
	}
	
	/// <summary>
	/// Treats timeLeft as seconds and formats it as m:ss, so 125 becomes 2:05. At zero with
	/// delivery still pending, it schedules Safeguard refreshRate seconds later and leaves the
	/// labels untouched; each refresh in that state schedules another call.
	/// </summary>
	void LabelUpdate()
	{
		timeLeft = Math.Max(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), 0);
		long minutes = timeLeft / 60;
		long seconds = timeLeft % 60;
		if (timeLeft <= 0 && PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, stateName)) {
            UnityHelpers.Delayed.Call (refreshRate, delegate (){
			
			Safeguard(stateName);
			});
		    return;
		}
		
		instantDeliveryPrice = DailyChallengeController.ConvertAwaitingTimeToInstantDeliveryPrice(timeLeft);
		deliveryPrice.text = instantDeliveryPrice.ToString();		
		deliveryTime.text = minutes + ":" + (seconds >= 10 ? seconds.ToString() : ("0" + seconds));
	}
	
	/// <summary>
	/// Returns the price cached by the last label refresh if there is one; otherwise it computes
	/// and caches it, or returns 0 without an item.
	/// </summary>
	public int GetInstantDeliveryPrice()
	{
		if (instantDeliveryPrice >= 0)
		{
			return instantDeliveryPrice;
		}
		
		if (item == null) {
			return 0;
		}
		
		timeLeft = Math.Max(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), 0);
		return instantDeliveryPrice = DailyChallengeController.ConvertAwaitingTimeToInstantDeliveryPrice(timeLeft);
	}

	void Safeguard(string stateName)
	{
		// Acts only when delivery is still pending and at least refreshRate seconds overdue. It
		// then logs a warning, upgrades through a key built from itemKey and stateName, and
		// accepts the delivery.
		if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, stateName) && PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName) <= -refreshRate)
		{
			string key = item.itemKey + "_" + stateName + "_deliveryTime_local";
			DDebug.LogWarning("Item delivery failed. Safeguard had to be used: " + item.itemKey + "_" + stateName + " Time: " + PersistentDataAccessors.TimeUntilUpgradeDelivery(item, stateName), LogTags.upgrades);
			DailyChallengeController.UpgradeItem (key);
			PersistentDataAccessors.AcceptUpgradeDelivery(item, stateName);
		}
	}


	
}

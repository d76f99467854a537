/*
 * Offers a once-a-day Facebook share for a hard-currency reward. The button is shown only when
 * more than a day has passed since the stored share time. A successful share grants the reward,
 * hides the button and records the share time. Sharing is only attempted when the server clock is
 * synced; otherwise a no-internet popup is shown.
 */
using UnityEngine;
using Galnovia;

public class FacebookShare : MonoBehaviour 
{
    public const string facebookUrl = "https://www.facebook.com/dialog/share?app_id=YOUR_FACEBOOK_APP_ID&display=popup&href=https://m.facebook.com/appcenter/major_gun&redirect_uri=https://www.facebook.com";
    public const string shareKey = "facebookShareLastTime";
    private const int dayInSeconds = 86400;

    [SerializeField]
    private UIButtonDelegate shareButton;
    [SerializeField]
    private UILabel eagleAmount;

    private void Awake()
    {
        shareButton.onClickHandler = delegate
        {
            // Eligibility is measured against server time, so sharing is refused without a sync.
            if (DailyChallengeController.isSync)
            {
                FacebookManager.Instance.Share(delegate
                {
                    UserPreferences.HardCurrency += UserPreferences.FacebookShareEaglesAmount;
                    shareButton.gameObject.SetActive(false);
                    SaveShareTime();
                });
            }
            else
            {
                PopupLoader.PopupDelegate<ConfirmMonit> popupDelegate = delegate (ConfirmMonit confirmMonit)
                {
                    confirmMonit.Show(Localization.Get("popupNoInternetHeader"), Localization.Get("popupNoInternetDsc"), false);
                };
                PopupLoader.Instance.GetPopup(popupDelegate, null);
            }
        };     
    }

    private void OnEnable()
    {
        shareButton.gameObject.SetActive(CheckShare());
        eagleAmount.text = " +     "+UserPreferences.FacebookShareEaglesAmount;
    }

    private static void SaveShareTime()
    {
        PersistentData.SetLong(shareKey, DailyChallengeController.isSync ? DailyChallengeController.serverTime : DailyChallengeController.localTime);
    }

    private static bool CheckShare()
    {
        // Times are in seconds: a stored 1000 against a server time of 87401 gives 86401 > 86400,
        // so the button shows. A difference of exactly 86400 still hides it.
        return (DailyChallengeController.serverTime - PersistentData.GetLong(shareKey)) > dayInSeconds;
    }
}

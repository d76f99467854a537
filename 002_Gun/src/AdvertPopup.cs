/*
 * Drives rewarded video ads and the popup bookkeeping around them through the shared singleton
 * popup base. Show ignores interstitial requests. For rewarded requests it picks a video slot from
 * the unit ID, asks Adunion4Unity to play it, and passes the completion handler to AdVedioCallBack
 * to run later. The delayed coroutines stand in for the ad's opened, closed, succeeded and failed
 * outcomes. Hide and OnOutroFinish then report the close, unregister the popup and let the base
 * show any queued popup.
 */
using UnityEngine;
using System;
using System.Collections;

public class AdvertPopup : AbstractSingletonPopup<AdvertPopup>
{
    /// <summary>
    /// Event name dispatched through Evt after a rewarded video finishes successfully, once the
    /// caller's completion handler has run.
    /// </summary>
    public const string videoAdWatchedEvent = "AdvertPopup.videoAdWatched";

    /// <summary>
    /// Guards Hide, which does nothing unless this flag is true.
    /// </summary>
    private bool _isDisplayed = false;

    private string _popupName = string.Empty;

    public AdvertPopup()
    {
    }

	/// <summary>
	/// Starts with the popup root hidden but every direct child active, so that activating the root
	/// alone is enough to make the whole popup visible.
	/// </summary>
	public override void Init ()
	{
		gameObject.SetActive (false);
		foreach (Transform child in gameObject.transform)
			child.gameObject.SetActive (true);
	}

    /// <summary>
    /// Only adType, adUnitID and completeHandler are used here; closedHandler, failHandler and
    /// queue have no effect on this path.
    /// </summary>
    public void Show(Adverts.Type adType, string adUnitID, Action completeHandler = null, Action closedHandler = null, Action failHandler = null, bool queue = true)
    {
        Debug.Log("+++ AdvertPopup.Show : " + adType.ToString());
		if (adType == Adverts.Type.interstitial) {
			return;
		}
		else if(adType == Adverts.Type.rewarded){
			// "double" and "energy" each map to their own slot ID, and any other unit ID,
			// including null, falls back to the third one.
			if(adUnitID == "double"){
				Adunion4Unity.Instance.ShowVideoAd ("23");
			}else if(adUnitID == "energy"){
				Adunion4Unity.Instance.ShowVideoAd ("22");
			}else{
				Adunion4Unity.Instance.ShowVideoAd ("18");
			}
			// The completion handler is registered after the video request, so the success
			// callback is wired outside this popup.
			AdVedioCallBack.Instance.SetCallback(completeHandler);
		}
    }

    IEnumerator SimulateAdOpened(float delay)
    {
        yield return new WaitForSeconds(delay);

        HideLoadingPopup();
        OnIntroFinish();
    }

    IEnumerator SimulateAdClosed(float delay, Action closedHandler)
    {
        yield return new WaitForSeconds(delay);
        Hide();
        if (closedHandler != null)
        {
            closedHandler();
        }
    }

    /// <summary>
    /// Runs the caller's handler first and only then broadcasts videoAdWatchedEvent, so listeners
    /// of the event see any state the handler changed.
    /// </summary>
    IEnumerator SimulateAdSuccess(float delay, Action completeHandler)
    {
        yield return new WaitForSeconds(delay);
        if (completeHandler != null)
        {
            completeHandler();
        }

        Evt.Dispatch(videoAdWatchedEvent);
    }

    /// <summary>
    /// Closes the loading popup before the optional no-internet notice, then hides this popup and
    /// only after that calls failHandler.
    /// </summary>
    IEnumerator SimulateAdFailed(float delay, Action failHandler = null)
    {
        yield return new WaitForSeconds(delay);
        HideLoadingPopup();
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ShowNoInternetPopup();
        }
        Hide();
        if (failHandler != null)
        {
            failHandler();
        }
    }

	public override void Hide ()
	{
		if (!_isDisplayed)
			return;
		// Sets the analytics name before OnOutroFinish reads it, so the close is reported under
		// "AdvertPopupClosed".
		_popupName = "AdvertPopupClosed";
		if (gameObject != null)
			gameObject.SetActive (false);
		OnOutroFinish ();
        _isDisplayed = false;
    }

    /// <summary>
    /// A queued request must hold exactly five entries in Show's parameter order; any other shape
    /// is dropped silently, and queue falls back to its default.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 5)
        {
            Show((Adverts.Type)showParams[0], (string)showParams[1], (Action)showParams[2], (Action)showParams[3], (Action)showParams[4]);
        }
    }

    private void ShowNoInternetPopup()
    {
        PopupLoader.PopupDelegate<ConfirmMonit> onOpened = delegate(ConfirmMonit confirmMonit)
        {
            confirmMonit.Show(Localization.Get("downloadnointernetheader"), Localization.Get("downloaderrorconnectiondescription"), false);
        };
        PopupLoader.Instance.GetPopup(onOpened);
    }

    private void ShowLoadingPopup()
    {
        PopupLoader.PopupDelegate<ConfirmMonit> onOpened = delegate(ConfirmMonit confirmMonit)
        {
            // Pressing cancel on the progress popup stops the pending rewarded load in Adverts, if
            // that instance exists, and hides this popup.
            confirmMonit.onConfirmClick = delegate(GameObject go)
            {
                if (Adverts.instance != null)
                {
                    Adverts.instance.KillRewardedLoading();
                }
                Hide();
            };
            confirmMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("requestingVideo"), Localization.Get("confirmationcancel"), false);
            confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
        };

        PopupLoader.Instance.GetPopup(onOpened);
    }

    private void HideLoadingPopup()
    {
        PopupLoader.Instance.HidePopup<ConfirmMonit>();
    }

    protected override void OnIntroFinish()
    {
        ReportPopupToAnalytics(_popupName);
    }

	protected override void OnOutroFinish ()
	{
		ReportPopupClosedToAnalytics(_popupName);
		UnregisterThisPopupDisplayed ();
        ShowQueuedPopupIfNeeded();
    }
}

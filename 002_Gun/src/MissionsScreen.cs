/*
 * Requests a DeltaDNA engagement each time the map screen is enabled and shows one interstitial ad
 * when two things are both true: the engagement has been handled and the world view has been shown
 * after the intro. Whichever of the two happens last triggers TryToShowInterstitialAd. A failed
 * request counts as handled. Engagement callbacks are ignored if the scene has changed since the
 * request was made. A plain UIMapShowNode event clears the view and the attempt flag, so the next
 * visit can try again.
 */
using DeltaDNA;
using Gun.Map;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class MissionsScreen : MonoBehaviour 
{
    /// <summary>
    /// Set by other code before the screen is enabled; it is sent once with the request, then reset
    /// to menu.
    /// </summary>
    public static UILocationParam UILocation;

    public enum UILocationParam
    {
        start,
        mission,
        menu
    }

    #region Constants
    private const string VIEW_TO_SHOW_INETRSTITIALS_ON = "worldView";
    #endregion

    /// <summary>
    /// Scene recorded at request time so late callbacks for an old scene are dropped.
    /// </summary>
    private string _currentSceneName = string.Empty;
    private string _currentViewName = string.Empty;
    private bool _deltaEngagamentProcessed = false;
    private bool _interstitialShowAttempted = false;

    public void OnEnable()
    {
        RequestDeltaEngagements();
    }

    public void Awake()
    {
        EvtBase<EvtDelegate<string>>.Register("UIMapShowNodeAfterIntro", OnUIMapNodeShownAfterIntro);
        EvtBase<EvtDelegate<string>>.Register("UIMapShowNode", OnUIMapNodeShown);
    }

    public void OnDestroy()
    {                 
        EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNodeAfterIntro", OnUIMapNodeShownAfterIntro);
        EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", OnUIMapNodeShown);
    }

    private void RequestDeltaEngagements()
    {
        // Cleared because each enable starts a new request; without GameAnalytics it stays false,
        // so no ad is tried from this screen.
        _deltaEngagamentProcessed = false;

        if (GameAnalytics.instance)
        {
            _currentSceneName = SceneManager.GetActiveScene().name;

            Engagement engagement = new Engagement("missionMapDP");
            engagement.AddParam("UILocation", UILocation.ToString());

            // Mission details are added only when a mission is selected on the map.
            if(MapView.CurrentMission)
            {
                engagement.AddParam("recommendedWeaponPower", MapView.CurrentMission.RecommendedWeaponPower);
                engagement.AddParam("missionPrimaryIndex", MapView.CurrentMission.missionIndex);
                engagement.AddParam("missionWorld", MapView.Instance.CurrentSet.missionSetName);
            }
            GameAnalytics.instance.RequestEngagement(engagement, OnDeltaEngagementComplete, onDeltaEngagementFailed);
            // Reset only happens when a request is sent, so without GameAnalytics the last value
            // is kept.
            UILocation = UILocationParam.menu; // Reset this to the default
        }
    }

    /// <summary>
    /// A failure is treated like a processed response, so a failed request does not block the ad.
    /// </summary>
    private void onDeltaEngagementFailed(Exception exception)
    {
        if (SceneHelpers.IsCurrentScene(_currentSceneName))
        {
            OnDDNAEngageProcessed();
        }
    }

    private void OnDeltaEngagementComplete(DeltaEngageParams engageParams, Engagement engagement)
    {
        if (SceneHelpers.IsCurrentScene(_currentSceneName))
        {
            GameAnalytics.instance.ProcessEngageResponse(engageParams, OnDDNAEngageProcessed);
        }
    }

    private void OnDDNAEngageProcessed()
    {
        _deltaEngagamentProcessed = true;

        // This covers the case where the world view was shown before the engagement finished.
        if(_currentViewName == VIEW_TO_SHOW_INETRSTITIALS_ON && _interstitialShowAttempted == false)
        {
            TryToShowInterstitialAd();
        }
    }

    private void TryToShowInterstitialAd()
    {
        if (!TutorialManager.TutorialPassed())
        {
            return;
        }

        // If we are loading a scene, we prefer not to show an ad...
        if (SceneLoader.IsAnySceneLoading())
        {
            return;
        }

        // Set only after the tutorial and scene-loading checks pass, so a blocked attempt can be
        // retried on the next trigger.
        _interstitialShowAttempted = true;

        PopupLoader.PopupDelegate<AdvertPopup> del = delegate (AdvertPopup advert)
        {
            advert.Show(Adverts.Type.interstitial, "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID");
        };
        PopupLoader.Instance.GetPopup(del);
    }

    private void OnUIMapNodeShownAfterIntro(string nodeName)
    {
        _currentViewName = nodeName;
        if (nodeName == VIEW_TO_SHOW_INETRSTITIALS_ON)
        {
            // This covers the case where the engagement finished before the world view was shown.
            if (_deltaEngagamentProcessed && !_interstitialShowAttempted)
            {
                TryToShowInterstitialAd();
            }
        }
    }

    /// <summary>
    /// Any ordinary node change leaves the world view, so the view name is cleared and one more ad
    /// attempt is allowed.
    /// </summary>
    private void OnUIMapNodeShown(string nodeName)
    {
        _interstitialShowAttempted = false;
        _currentViewName = string.Empty;
    }
}

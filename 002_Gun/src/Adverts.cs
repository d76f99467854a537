/*
 * Wraps Google Mobile Ads interstitial and rewarded video ads behind one singleton that stores the
 * caller's callbacks for each request and fires them from ad SDK events. SDK event handlers update
 * loading and loaded flags, then pass the caller-facing work to Loom.QueueOnMainThread, where the
 * ...MainThread methods invoke the stored callbacks and clear them. Each request is guarded by a
 * timeout coroutine (4 s for interstitials, 60 s for rewarded) that reports failure and drops the
 * ad if it never opens. Rewarded ads can be preloaded, and a show request made during preloading
 * is finished by the preload's result. Interstitials are cached per ad unit in
 * CachedInterstitials.
 */
using UnityEngine;
using UnityHelpers;
using GoogleMobileAds.Api;
using GoogleMobileAds;
using System.Collections.Generic;

public class Adverts : MonoSingleton<Adverts>
{
  public enum Type 
  {
    rewarded,
    interstitial
  }

  public struct UnitID 
  {
    public const string FOR_DOUBLE_REWARD = "YOUR_ADMOB_UNIT_ID_DOUBLE_REWARD"; 
    public const string FOR_HARD_CURRENCY = "YOUR_ADMOB_UNIT_ID_HARD_CURRENCY";
    public const string FOR_ENERGY = "YOUR_ADMOB_UNIT_ID_ENERGY";    
    
    public const string MAIN_MENU = "YOUR_ADMOB_UNIT_ID_MAIN_MENU";
    public const string MAP = "YOUR_ADMOB_UNIT_ID_MAP";
    public const string MISSION_COMPLETE = "YOUR_ADMOB_UNIT_ID_MISSION_COMPLETE";
    public const string MISSION_FAILED = "YOUR_ADMOB_UNIT_ID_MISSION_FAILED";
  }

  const float REWARDED_TIMEOUT = 60;
  const float INTERSTITIAL_TIMEOUT = 4;
  const int INTERSTITIAL_MAX_LOAD_ON_FAIL = 3;

  bool _adDisplayed = false;

  InterstitialAd _interstitialAd;
  Coroutine _interstitialTimeoutCoroutine;
  CachedInterstitials _cachedInterstitials = new CachedInterstitials();

  RewardBasedVideoAd _rewardedAd;
  Coroutine _rewardedTimeoutCoroutine;
  bool _isRewardedLoading = false;
  bool _isRewardedPreloading = false;
  bool _isRewardedLoaded = false;
  bool _rewardedEventsAdded = false;
  bool _rewardedBonusEventAdded = false;
  bool _rewardedPreloadingEventsAdded = false;

  //if rewarded preloading is not finished and we already tried to play
  bool _displayAdAfterPreloading = false;

  //needed foe not to play ads that failed to play
  int _interstitialFailReloadingCount = 0;

	System.Action _onInterstitialFinished = null;
	System.Action _onInterstitialFailed = null;
	System.Action _onInterstitialOpened = null;

	System.Action _onRewardedComplete = null;
	System.Action _onRewardedClosed = null;
	System.Action _onRewardedFailed = null;
	System.Action _onRewardedLoaded = null;
	System.Action _onRewardedOpened = null;

  public bool IsInterstitialAvailable(string adUnitID) 
  {
    return false; 
  }

  #region INTERSTITIAL

  public void Awake() 
  {
  }

  public void ShowInterstitial(string adUnitID, System.Action onFinished, System.Action onFailed, System.Action onOpened) 
  {
  }

  /// <summary>
  /// Only StopCoroutine is guarded by the null check, so the field is reset even when no timeout
  /// was running; that lets a later request start a fresh timeout.
  /// </summary>
  void KillInterstitialTimeout() 
  {
    if(_interstitialTimeoutCoroutine != null)
      StopCoroutine(_interstitialTimeoutCoroutine);
      
      _interstitialTimeoutCoroutine = null;
  }

  System.Collections.IEnumerator InterstitialTimeout() 
  {
    // If the interstitial has not opened within 4 seconds, it is reported as failed and dropped;
    // InterstitialOpenedMainThread stops this coroutine before that point when the ad opens in
    // time.
    yield return new WaitForSeconds(INTERSTITIAL_TIMEOUT);

    ShowInterstitialFailed("Interstitial ad killed after timeout", _interstitialAd);
    if(_interstitialAd != null)
      NullInterstitial();
    
    // Called from inside this coroutine, so it stops itself and clears the field.
    KillInterstitialTimeout();
  }

  void NullInterstitial() 
  {
  }

  void OnInterstitialLoaded(object sender, System.EventArgs args)
  {
    if (sender != null) 
    {
      // A successful load resets this ad's failed-load counter in the cache.
      _cachedInterstitials.ResetNumFailedLoads(sender as InterstitialAd);
    } 
    else 
    {
      // sender null here, interstitial was already used
      ExterminateInterstitial();
    }
  }

  InterstitialAd GetInterstitial(string adUnitID) 
  {
    return null;
  }

  InterstitialAd LoadInterstitial(string adUnitID) 
  {
    return null;
  }


  InterstitialAd LoadInterstitial(InterstitialAd interstitial) 
  {
    return null;
  }

  void ShowInterstitialFailed(string reason, InterstitialAd interstitial)
  {
  }

  void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs args)
  {
  }

  void InterstitialFailedMainThread()
  {
    // The failure callback runs before ClearInterstitial, so it is called at most once per
    // request; a later event finds the field null.
    if (_onInterstitialFailed != null) _onInterstitialFailed();

    ClearInterstitial();
  }

  void OnInterstitialClosed(object sender, System.EventArgs args)
  {
  }

  void PreloadFreshInterstitial(InterstitialAd interstitial) 
  {
  }

  void InterstitialClosedMainThread() 
  {
    if (_onInterstitialFinished != null) _onInterstitialFinished();

    ClearInterstitial();
  }

  void OnInterstitialOpened(object sender, System.EventArgs args)
  {
    // The SDK event only queues work, and the timeout stop and the caller's callback run later in
    // InterstitialOpenedMainThread.
    Loom.QueueOnMainThread(InterstitialOpenedMainThread);
  }

  void InterstitialOpenedMainThread()
  {
    KillInterstitialTimeout();

    if (_onInterstitialOpened != null) _onInterstitialOpened();
  }

  /// <summary>
  /// Resets the request's state: all three interstitial callbacks, the current ad reference and the
  /// shared _adDisplayed flag, which ClearRewarded also resets.
  /// </summary>
  void ClearInterstitial()
  {
    _onInterstitialFinished = null;
    _onInterstitialFailed = null;
    _onInterstitialOpened = null;
    _interstitialAd = null;

    _adDisplayed = false;
  }

  void ExterminateInterstitial()
  {
  }

  #endregion

  #region REWARDED

  public void ShowRewarded(System.Action onComplete, System.Action onClosed, System.Action onFailed, System.Action onLoaded, System.Action onOpened = null)
  {
  }

  public void PreloadRewarded()
  {
  }

  /// <summary>
  /// Does nothing unless a load or preload is in progress. With an ad present it runs the closed
  /// path directly, so the caller's onClosed callback fires at once, before the ad is dropped.
  /// </summary>
  public void KillRewardedLoading()
  {
    if (_isRewardedLoading || _isRewardedPreloading)
    {
      if (_rewardedAd != null) {

        RewardClosedMainThread();
        NullRewarded();
      }

      _isRewardedLoading = _isRewardedPreloading = false;
      KillRewardedTimeout();
    }
  }

  void KillRewardedTimeout() 
  {
    if(_rewardedTimeoutCoroutine != null)
      StopCoroutine(_rewardedTimeoutCoroutine);   

    _rewardedTimeoutCoroutine = null;
  }

  System.Collections.IEnumerator RewardedTimeout() 
  {
    // 60 seconds is measured from when the coroutine starts. Expiry reports failure, drops the ad
    // and clears both loading flags and _displayAdAfterPreloading, so a preload result that
    // arrives late is not treated as a pending show.
    yield return new WaitForSeconds(REWARDED_TIMEOUT);

    ShowRewardedFailed("Rewarded ad loading killed after timeout", _rewardedAd);
    if(_rewardedAd != null) 
      NullRewarded();

    _isRewardedLoading = _isRewardedPreloading = false;
    _displayAdAfterPreloading = false;

    // As with interstitials, this stops the running coroutine itself and clears the field.
    KillRewardedTimeout();
  }

  void NullRewarded() 
  {
  }


  void OnRewardedLoaded(object sender, System.EventArgs args)
  {
  }  

  void OnRewardedClicked(object sender, System.EventArgs args)
  {
    Evt.Dispatch("GameAnalitycs.RewardedClicked");
  }  
  
  void OnRewardedPreloadingFinished(object sender, System.EventArgs args)
  {
    DDebug.Log("==== rewarded preloading finished");

    // A show request arrived while the preload was still running, so the finished preload is
    // handled as a normal load for that request.
    if (_displayAdAfterPreloading) 
    {
      DDebug.Log("==== play after preloading");
      _displayAdAfterPreloading = false;

      OnRewardedLoaded(sender, args);
    } else 
    {
      // No request is waiting, so the ad is only marked ready for the next show, and the preload
      // handlers are removed.
      Evt.Dispatch("GameAnalitycs.RewardedLoaded");
      _isRewardedPreloading = false;
      _isRewardedLoaded = true;
      RemovePreloadingEvents();
    }
    // Both branches stop the rewarded timeout, queued through Loom rather than inside the SDK
    // event.
    Loom.QueueOnMainThread(KillRewardedTimeout);
  }

  void ShowRewardedFailed(string reason, RewardBasedVideoAd rewarded)
  {
  }

  void OnRewardedFailed(object sender, AdFailedToLoadEventArgs args)
  {
  }

  void RewardedFailedMainThread()
  {
    if (_onRewardedFailed != null) _onRewardedFailed();

    ClearRewarded();
  }

  void OnRewardedPreloadingFailed(object sender, AdFailedToLoadEventArgs args)
  {
    // Mirrors OnRewardedPreloadingFinished. A waiting show request gets the failure through the
    // normal failed path, otherwise only the state is reset.
    if (_displayAdAfterPreloading) 
    {
      OnRewardedFailed(sender, args);
      _displayAdAfterPreloading = false;
    } else 
    {
      Evt.Dispatch("GameAnalitycs.RewardedFailed");
      _isRewardedPreloading = false;
      _isRewardedLoaded = false;

      RemovePreloadingEvents();
    }
    
    Loom.QueueOnMainThread(KillRewardedTimeout);
  } 

  void OnRewardedOpened(object sender, System.EventArgs e)
  {
    // Opening uses up the loaded ad, so it no longer counts as ready.
    _isRewardedLoaded = false;
    Evt.Dispatch("GameAnalitycs.RewardedDisplayed");
    Loom.QueueOnMainThread(RewardedOpenedMainThread);
  }

  void RewardedOpenedMainThread()
  {
    KillRewardedTimeout();

    if (_onRewardedOpened != null) _onRewardedOpened();
  }


  void OnRewardedFinished(object sender, Reward e)
  {
    Evt.Dispatch("GameAnalitycs.RewardedBonus");
    _isRewardedLoaded = false;

    // With no completion callback there is nothing to queue, so the request state is cleared
    // immediately.
    if (_onRewardedComplete != null) 
    {
      Loom.QueueOnMainThread(RewardedCompleteMainThread);
    }
    else 
    {
      ClearRewarded();
    }

    // Preloading again after every finished ad keeps a rewarded ad ready for the next request.
    Loom.QueueOnMainThread(PreloadRewarded);
  }

  void RewardedCompleteMainThread()
  {
    if (_onRewardedComplete != null) 
    {
      // The callback is nulled after it runs because ClearRewarded does not clear
      // _onRewardedComplete, so a second queued call does not grant the reward again.
      _onRewardedComplete();
      _onRewardedComplete = null;
    }

    ClearRewarded();
  }
  
  void OnRewardedClosed(object sender, System.EventArgs e)
  {
    _isRewardedLoaded = false;

    DDebug.Log("==== rewarded closed");

    if (_onRewardedClosed != null) 
    {
      Loom.QueueOnMainThread(RewardClosedMainThread);
    }
    else 
    {
      ClearRewarded();
    }

    // The ad reference is dropped at once, in the SDK event, while the caller's onClosed callback
    // runs later from the queue.
    NullRewarded();
    Loom.QueueOnMainThread(PreloadRewarded);
  }

  void RewardClosedMainThread()
  {
    if (_onRewardedClosed != null) 
    {
      // As with completion, ClearRewarded leaves _onRewardedClosed alone, so it is cleared here
      // once it has run.
      _onRewardedClosed();
      _onRewardedClosed = null;
    } 
    
    ClearRewarded();
  }

  /// <summary>
  /// Clears only the failed, opened and loaded callbacks and _adDisplayed; the complete and closed
  /// callbacks are cleared by their own handlers after they run.
  /// </summary>
  void ClearRewarded()
  {
    _onRewardedFailed = null;
    _onRewardedOpened = null;
    _onRewardedLoaded = null;
    _adDisplayed = false;
  }

  void RemovePreloadingEvents()
  {
  }

  #endregion  

  /// <summary>
  /// Keeps four parallel lists where index i of each list describes the same entry: ad unit id, ad
  /// object, whether events are attached, and the failed-load count. Add appends to all four
  /// together so the indexes stay aligned.
  /// </summary>
  internal class CachedInterstitials 
  {
    List<InterstitialAd> _interstitials = new List<InterstitialAd>();
    List<string> _ids = new List<string>();
    List<bool> _areEventsAttached = new List<bool>();
    List<int> _numFailedLoads = new List<int>();

    /// <summary>
    /// Adds in to cache ad with id, number of failed to load times it initiated to 0
    /// </summary>
    public void Add(string id, InterstitialAd interstitial) 
    {
      // No duplicate check: adding an id twice makes a second entry, and every lookup by id finds
      // only the first.
      _ids.Add(id);
      _interstitials.Add(interstitial);
      _areEventsAttached.Add(false);
      _numFailedLoads.Add(0);
    }

    public bool Contain(string id) 
    {
      return _ids.Contains(id);
    }

    public void SetEventsAttached(string id, bool value) 
    {
      // An unknown id is ignored with no error.
      int index = _ids.IndexOf(id);

      if (index > -1) 
      {
        _areEventsAttached[index] = value;
      }
    }

    public InterstitialAd Get(string id) 
    {
      int index = _ids.IndexOf(id);

      if (index > -1) 
      {
        return _interstitials[index];
      }

      return null;
    }

    public string GetIDOf(InterstitialAd interstitial) 
    {
      // Looks the ad up by object, so an ad not in the cache gives string.Empty, not null.
      int index = _interstitials.IndexOf(interstitial);

      if (index > -1) 
      {
        return _ids[index];
      } 

      return string.Empty;
    }

    public bool AreEventsAttachedFor(string id) 
    {
      int index = _ids.IndexOf(id);

      // An unknown id counts as not attached.
      return index > -1 && _areEventsAttached[index];
    }

    public void Remove(InterstitialAd ad) 
    {
    }

    public void IncrementNumFailedLoads(InterstitialAd forAd) 
    {
      // Ads not in the cache are ignored, so their failures are not counted.
      int index = _interstitials.IndexOf(forAd);

      if (index > -1) 
      {
        _numFailedLoads[index] += 1;
      }
    }

    public void ResetNumFailedLoads(InterstitialAd forAd) 
    {
      int index = _interstitials.IndexOf(forAd);

      if (index > -1) 
      {
        _numFailedLoads[index] = 0;
      }
    }

    public int GetNumFailedLoads(InterstitialAd forAd) 
    {
      int index = _interstitials.IndexOf(forAd);

      if (index > -1) 
      {
        return _numFailedLoads[index];
      }

      // Unknown ads report zero failures.
      return 0;
    }
  }
}

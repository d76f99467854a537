// Stand-in for Google Mobile Ads' ad types (GoogleMobileAds.Api): there is never an ad to fill a request,
// so every load ends in OnAdFailedToLoad and nothing shows.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        /// <summary>
        /// This stub never raises OnAdLoaded, OnAdOpening or OnAdClosed; handlers can be attached
        /// but are never called.
        /// </summary>
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public string AdUnitId { get; private set; }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("[GoogleMobileAds] interstitial " + AdUnitId + ": no fill");
            // OnAdFailedToLoad is raised inside LoadAd, before it returns; the SDK raises load
            // events later, once the request is answered.
            if (OnAdFailedToLoad != null)
            {
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd _instance;

        public static RewardBasedVideoAd Instance
        {
            get { return _instance ?? (_instance = new RewardBasedVideoAd()); }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Debug.Log("[GoogleMobileAds] rewarded video " + adUnitId + ": no fill");
            if (OnAdFailedToLoad != null)
            {
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }
    }
}

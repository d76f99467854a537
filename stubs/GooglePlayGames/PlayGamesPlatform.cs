// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: the player is never signed in, so
// player stats answer SignInRequired and real-time rooms fail to connect.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        private readonly RealTimeMultiplayerClient _realTime = new RealTimeMultiplayerClient();

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public RealTimeMultiplayerClient RealTime { get { return _realTime; } }

        public void GetPlayerStats(Action<CommonStatusCodes, PlayerStats> callback)
        {
            Debug.Log("[GooglePlayGames] player stats: not signed in");
            callback(CommonStatusCodes.SignInRequired, new PlayerStats());
        }
    }
}

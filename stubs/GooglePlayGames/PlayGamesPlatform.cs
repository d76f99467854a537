// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: the player is never signed in, so
// player stats answer SignInRequired and real-time rooms fail to connect; events count only for a player signed in to Social.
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

        public EventsClient Events { get; } = new EventsClient();

        public void GetPlayerStats(Action<CommonStatusCodes, PlayerStats> callback)
        {
            Debug.Log("[GooglePlayGames] player stats: not signed in");
            callback(CommonStatusCodes.SignInRequired, new PlayerStats());
        }
    }

    public class EventsClient
    {
        private readonly System.Collections.Generic.Dictionary<string, ulong> counts = new System.Collections.Generic.Dictionary<string, ulong>();

        public void IncrementEvent(string eventId, uint stepsToIncrement)
        {
            if (Social.localUser.authenticated)
            {
                ulong old;
                counts[eventId] = (counts.TryGetValue(eventId, out old) ? old : 0) + stepsToIncrement;
            }
        }

        public ulong GetCount(string eventId)
        {
            ulong count;
            return counts.TryGetValue(eventId, out count) ? count : 0;
        }
    }
}

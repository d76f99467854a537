using System;
using System.Collections.Generic;
using UnityEngine;
using Gun.FirebaseManagment;

namespace Galnovia.dataSynchro
{
    /// <summary>
    /// PersistentDataSynchro's time and remote storage: the server time of the daily challenge
    /// clock, and the signed-in player's profile in the Firebase database (the data image plus
    /// metadata: when, from which device, and how far in each world). Sits on the synchro's
    /// GameObject.
    /// </summary>
    public class FirebaseSynchroBridge : MonoBehaviour, ITimestamp, IExternalStorage
    {
        private const int WORLDS_COUNT = 4;

        private const string TIMESTAMP_KEY = "timestamp";
        private const string DEVICE_NAME_KEY = "devicename";
        private const string WORLD_PROGRESS_KEY = "worldProgress";

        public static FirebaseSynchroBridge Instance { get; private set; }

        /// <summary>
        /// Metadata of the stored profile as last read; null before any read.
        /// </summary>
        private Dictionary<string, object> _lastMetadata;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public bool IsTimestampAvailable()
        {
            return DailyChallengeController.isSync;
        }

        public long GetTimestamp()
        {
            return DailyChallengeController.isSync ? DailyChallengeController.serverTime : -1L;
        }

        public bool IsExternalStorageAvailable()
        {
            FirebaseManager firebase = FirebaseManager.Instance;
            return firebase != null && firebase.IsSignedIn && firebase.Db != null;
        }

        public void GetLastUpdateTimestamp(Action<long> onTimestampReceived)
        {
            FirebaseManager.Instance.Db.GetProfileMetadata(FirebaseManager.Instance.UserId, metadata =>
            {
                _lastMetadata = metadata;
                object timestamp;
                onTimestampReceived(metadata != null && metadata.TryGetValue(TIMESTAMP_KEY, out timestamp) ? Convert.ToInt64(timestamp) : -1L);
            });
        }

        public void GetAppDataImage(Action<Dictionary<string, object>> onAppDataImageReceived)
        {
            FirebaseManager.Instance.Db.GetProfile(FirebaseManager.Instance.UserId, onAppDataImageReceived);
        }

        public void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, Action<bool> onAppDataImageSet)
        {
            int[] progress = GetLocalWorldProgress();
            MetadataProfile metadata = new MetadataProfile(timestamp, SystemInfo.deviceModel, progress[0], progress[1], progress[2], progress[3]);
            FirebaseManager.Instance.Db.SaveProfile(FirebaseManager.Instance.UserId, dataImage, metadata, success =>
            {
                if (success)
                {
                    _lastMetadata = metadata.ToDictionary();
                }
                onAppDataImageSet(success);
            });
        }

        /// <summary>
        /// Device the stored profile was saved from; empty when unknown.
        /// </summary>
        public string GetDeviceName()
        {
            object name;
            return _lastMetadata != null && _lastMetadata.TryGetValue(DEVICE_NAME_KEY, out name) && name != null ? name.ToString() : string.Empty;
        }

        /// <summary>
        /// Progress of the stored profile in each world, in percent; zeros when unknown.
        /// </summary>
        public int[] GetWorldProgress()
        {
            int[] progress = new int[WORLDS_COUNT];
            for (int i = 0; i < WORLDS_COUNT; i++)
            {
                object value;
                if (_lastMetadata != null && _lastMetadata.TryGetValue(WORLD_PROGRESS_KEY + (i + 1), out value))
                {
                    progress[i] = Convert.ToInt32(value);
                }
            }
            return progress;
        }

        /// <summary>
        /// Same measure as the conflict dialog shows for the local data.
        /// </summary>
        private static int[] GetLocalWorldProgress()
        {
            int[] progress = new int[WORLDS_COUNT];
            var missionSets = PersistentAssets.instance.allWorldsMissions.missionSets;
            for (int i = 0; i < WORLDS_COUNT && i < missionSets.Count; i++)
            {
                progress[i] = Mathf.RoundToInt(missionSets[i].GetWorldProgress() * 100f);
            }
            return progress;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Firebase.Database;
using Galnovia;
using Galnovia.dataSynchro;
using UnityEngine;
using Xunit;
using Result = Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult;

namespace Gun.Tests
{
    /// Job 22's cloud save through PersistentDataSynchro and its FirebaseSynchroBridge, against the Firebase stand-in's tree.
    public class CloudSaveTests : OnlineTest
    {
        const string Uid = "uid-cloud";
        static readonly long Noon = new DateTimeOffset(2026, 3, 2, 12, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();

        PersistentDataSynchro synchro;
        Gun.FirebaseManagment.FirebaseManager firebase;

        static DatabaseReference Profile { get { return FirebaseDatabase.DefaultInstance.RootReference.Child("profiles/" + Uid); } }

        public CloudSaveTests()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            ForgetLastChange();
        }

        public override void Dispose()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            if (firebase != null) UnityEngine.Object.DestroyImmediate(firebase.gameObject); // its OnDestroy leaves the auth's StateChanged
            Profile.RemoveValueAsync();
            FirebaseDatabase.DefaultInstance.RootReference.Child("users/" + Uid).RemoveValueAsync();
            base.Dispose();
        }

        /// A game just started holds no data change yet (PersistentData keeps its last change time in a static).
        static void ForgetLastChange()
        {
            typeof(PersistentData).GetField("_lastChangeTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
        }

        /// The splash scene's objects: the synchro with its bridge, the clock, Firebase signed in, the world list.
        /// With serverTime > 0 the test plays the time server's part (there is no network): GetTimeStamp handles its
        /// answer, unix seconds, as on a reply, and the synchro takes that time at its Start.
        void StartGame(long serverTime)
        {
            new GameObject("coroutines").AddComponent<CoroutineRunner>();
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.allWorldsMissions = ScriptableObject.CreateInstance<AllChallengeMissions>();
            Resources.Register(GetTimeStamp.configPath, ScriptableObject.CreateInstance<GetTimeStampConfig>());
            var clock = new GameObject("timestamp").AddComponent<GetTimeStamp>();
            var go = new GameObject("synchro");
            go.SetActive(false);
            go.AddComponent<FirebaseSynchroBridge>();
            synchro = go.AddComponent<PersistentDataSynchro>();
            go.SetActive(true);
            firebase = new GameObject("firebase").AddComponent<Gun.FirebaseManagment.FirebaseManager>();
            if (serverTime > 0)
                typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", Fields).Invoke(clock, new object[] { GetTimeStamp.UnixTimeStampToDateTime(serverTime), serverTime });
            EngineLoop.Tick();
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest(Uid);
            Assert.True(Await(() => firebase.IsSignedIn));
        }

        Result Sync()
        {
            var results = new List<Result>();
            synchro.SynchronizeData(results.Add, 7f);
            Assert.True(Await(() => results.Count > 0));
            return results[0];
        }

        Result Push()
        {
            var results = new List<Result>();
            synchro.PushAppDataToExternalDataStore(results.Add, 7f);
            Assert.True(Await(() => results.Count > 0));
            return results[0];
        }

        static long StoredStamp() { return (long)Profile.Child("metadata/timestamp").GetValueAsync().Result.Value; }

        static object Stored(string key) { return Profile.Child("dataimage/" + key).GetValueAsync().Result.Value; }

        /// The same player on a second device: the first one's objects gone, prefs of its own, a fresh start.
        void OtherDevice()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            UnityEngine.Object.DestroyImmediate(firebase.gameObject);
            EngineLoop.Reset();
            PlayerPrefs.Folder = Path.Combine(DataFolder, "other");
            typeof(GameTest).GetMethod("FreshStatics", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            ForgetLastChange();
        }

        /// What another device's push leaves: PersistentData's full keys (name, type letter, e for encrypted; '.' escaped) and values.
        static void StoreProfile(long timestamp, float soft, int tries)
        {
            Profile.SetValueAsync(new Dictionary<string, object>
            {
                { "dataimage", new Dictionary<string, object> { { "softCurrencyKey_fe", soft }, { "UserPreferences%_dShootingRangeTriesLeftDaily_ie", tries } } },
                { "metadata", new MetadataProfile(timestamp, "Tablet", 40, 5, 0, 0).ToDictionary() },
            });
        }

        [Fact]
        public void Pull_AFreshDeviceTakesTheStoredProfile_ThenFindsItSynchronized()
        {
            StoreProfile(Noon - 3600, 5000f, 2);
            StartGame(Noon);

            Assert.Equal(Result.externalDataImagePulled, Sync());

            Assert.Equal(5000f, UserPreferences.SoftCurrency);
            Assert.Equal(2, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.Equal(Noon - 3600, synchro.GetLastExternalDataTimestamp());
            Assert.Equal("Tablet", FirebaseSynchroBridge.Instance.GetDeviceName());
            Assert.Equal(new[] { 40, 5, 0, 0 }, FirebaseSynchroBridge.Instance.GetWorldProgress());
            Assert.Equal(Result.dataAlreadySynchronized, Sync());
        }

        [Fact]
        public void Push_OnceTheServerTimeIsKnown_StoresTheProfile_ThatAnotherDevicePulls()
        {
            StartGame(Noon);
            UserPreferences.SoftCurrency = 1234;
            UserPreferences.ShootingRangeTriesLeftDaily = 1;

            Assert.Equal(Result.localDataImagePushed, Push());

            Assert.Equal(1234.0, Stored("softCurrencyKey_fe"));
            Assert.Equal(1L, Stored("UserPreferences%_dShootingRangeTriesLeftDaily_ie"));
            long pushed = StoredStamp();
            Assert.InRange(pushed, Noon, Noon + 2);
            Assert.Equal(SystemInfo.deviceModel, Profile.Child("metadata/devicename").GetValueAsync().Result.Value);
            Assert.Equal(Result.dataAlreadySynchronized, Sync());

            OtherDevice();
            StartGame(Noon + 60);
            Assert.Equal(Result.externalDataImagePulled, Sync());
            Assert.Equal(1234f, UserPreferences.SoftCurrency);
            Assert.Equal(1, UserPreferences.ShootingRangeTriesLeftDaily);
        }

        [Fact]
        public void Sync_PushesALocalChange_PullsAnotherDevicesLaterPush_AndReportsAConflictWhenBothChanged()
        {
            StoreProfile(Noon - 3600, 5000f, 2);
            StartGame(Noon);
            Assert.Equal(Result.externalDataImagePulled, Sync());

            EngineLoop.RunFor(2f);
            UserPreferences.SoftCurrency = 5100; // played here only: pushed
            Assert.Equal(Result.localDataImagePushed, Sync());
            Assert.Equal(5100.0, Stored("softCurrencyKey_fe"));

            EngineLoop.RunFor(2f);
            StoreProfile(StoredStamp() + 1, 7000f, 1); // played on the other device only: pulled
            Assert.Equal(Result.externalDataImagePulled, Sync());
            Assert.Equal(7000f, UserPreferences.SoftCurrency);

            EngineLoop.RunFor(3f);
            StoreProfile(StoredStamp() + 1, 9000f, 0); // played on both: neither side is overwritten
            UserPreferences.SoftCurrency = 7100;
            Assert.Equal(Result.conflictExternalAndLocalDataChanged, Sync());
            Assert.Equal(7100f, UserPreferences.SoftCurrency);
            Assert.Equal(9000.0, Stored("softCurrencyKey_fe"));

            // The player takes the stored profile, as the conflict popup's confirm button asks.
            var results = new List<Result>();
            synchro.PullAppDataFromExternalDataStore(results.Add, 15f, synchro.GetLastExternalDataTimestamp());
            Assert.True(Await(() => results.Count > 0));
            Assert.Equal(Result.externalDataImagePulled, results[0]);
            Assert.Equal(9000f, UserPreferences.SoftCurrency);
            Assert.Equal(0, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.Equal(Result.dataAlreadySynchronized, Sync());
        }

        [Fact]
        public void Sync_WithoutServerTime_APlayedDeviceAgainstAStoredProfile_CannotTellWhichIsNewer()
        {
            StoreProfile(Noon - 3600, 5000f, 2);
            StartGame(0); // the time server is out of reach
            UserPreferences.SoftCurrency = 300;
            EngineLoop.Tick();

            Assert.Equal(Result.conflictCantTellWhenLocalWasChanged, Sync());
            Assert.Equal(300f, UserPreferences.SoftCurrency);
            Assert.Equal(5000.0, Stored("softCurrencyKey_fe"));
        }

        [Fact]
        public void Sync_WithoutServerTime_CannotPushALocalChange_AndTheNextSyncIsNotHeldPending()
        {
            PlayerPrefs.SetString("PersistentData.timestamp", (Noon - 3600).ToString()); // a change dated in an earlier session
            StartGame(0); // the time server is out of reach, nothing stored online

            var results = new List<Result>();
            synchro.SynchronizeData(results.Add, 7f);
            Assert.True(Await(() => results.Count == 1));
            synchro.SynchronizeData(results.Add, 7f);
            Assert.True(Await(() => results.Count == 2));
            EngineLoop.RunFor(8f); // past both timeouts

            Assert.Equal(new[] { Result.failedNoTimestamp, Result.failedNoTimestamp }, results);
        }
    }
}

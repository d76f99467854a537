/*
 * Wraps the Firebase Realtime Database for the game. Initialize resolves child references for
 * users, profiles, invites, friends, four shooting-range leaderboard families, map ids, PvP scores
 * and a version value. It then primes FirebaseDbDataCache and starts listeners. Reads go through
 * GetValueAsync, and each continuation is queued back with Loom.QueueOnMainThread before it
 * touches the cache or calls the caller's callback. Social leaderboards are per-player copies
 * keyed by day or week plus the owner's id, so a score save fans out to every friend's copy, and
 * AddFriend cross-copies existing scores. Day and week keys all come from
 * DailyChallengeController.serverTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using Firebase.Database;
using JetBrains.Annotations;
using UnityEngine;

namespace Gun.FirebaseManagment
{
    /// <summary>
    /// Initialize must run before any other member. Until then every DatabaseReference field and
    /// DataCache hold their default null, and any read or write would throw on them.
    /// </summary>
    public class FirebaseDbHandler
    {
        /// <summary>
        /// Day key pattern, four-digit year, two-digit month and two-digit day joined by hyphens.
        /// Daily map nodes are named with it, and it also prefixes daily social and global
        /// leaderboard ids. If it changes, keys written with the old pattern are no longer looked
        /// up.
        /// </summary>
        public const string dateFormat = "yyyy-MM-dd";

        /// <summary>
        /// ObscuredPrefs key for the ids of invitations this device has written, joined by the
        /// separator below. SaveInvitation appends to it and CheckAcceptedInvitations splits it.
        /// </summary>
        private const string activeInvitationsPrefsKey = "FirebaseDbHandler.ActiveInvitations";

        /// <summary>
        /// Only the first character is used when appending, while Split uses the whole array. Any
        /// extra character added here would be split on but never written.
        /// </summary>
        private readonly char[] activeInvitationsSeparator = new char[] {';'};
        
        /// <summary>
        /// Event names passed to Evt&lt;T&gt;.Dispatch by the ValueChanged handlers. Subscribers
        /// elsewhere listen by these exact strings, so renaming a value silently disconnects them.
        /// </summary>
        public class Events
        {
            /// <summary>
            /// Dispatched with the FriendsList built from the friends node's child keys.
            /// </summary>
            public const string friendsListChanged = "FirebaseDbHandler.FriendsListChanged";
            /// <summary>
            /// This and the three names below are dispatched with a freshly built Leaderboard,
            /// after the matching cache slot has been validated with it.
            /// </summary>
            public const string shootingRangeDailySocialLeaderboardChanged = "FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged";
            public const string shootingRangeWeeklySocialLeaderboardChanged = "FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged";
            public const string shootingRangeDailyGlobalLeaderboardChanged = "FirebaseDbHandler.shootingRangeDailyGlobalLeaderboardChanged";
            public const string shootingRangeWeeklyGlobalLeaderboardChanged = "FirebaseDbHandler.shootingRangeWeeklyGlobalLeaderboardChanged";
        }

        /// <summary>
        /// Root of the default database. SaveProfile writes through it with absolute multi-path
        /// keys, and every other reference below is a child of it.
        /// </summary>
        private DatabaseReference rootNode;
        private DatabaseReference usersNode;
        private DatabaseReference profilesNode;
        private DatabaseReference invitesNode;
        private DatabaseReference facebookUsersNode;
        private DatabaseReference friendsNode;
        /// <summary>
        /// Holds one child per player and day, named by MakeDailyShootingRangeLeaderboardId. Each
        /// child contains scores keyed by the scorer's user id.
        /// </summary>
        private DatabaseReference dailySocialLeaderboardNode;
        private DatabaseReference weeklySocialLeaderboardNode;
        /// <summary>
        /// Holds one shared child per server day, named by
        /// MakeDailyGlobalShootingRangeLeaderboardId. Every player's score sits directly under it.
        /// </summary>
        private DatabaseReference dailyGlobalLeaderboardNode;
        private DatabaseReference weeklyGlobalLeaderboardNode;
        /// <summary>
        /// Children are keyed by the server day string, and each holds a single value that the
        /// getters turn into a string.
        /// </summary>
        private DatabaseReference dailyMaps;
        /// <summary>
        /// Children are keyed by the GetServerWeek string, which takes the form year, hyphen, week
        /// number.
        /// </summary>
        private DatabaseReference weeklyMaps;
        /// <summary>
        /// The single value read by GetCurrentBundleVersionCode.
        /// </summary>
        private DatabaseReference version;

        /// <summary>
        /// One flat node for all players' PvP scores, keyed by user id. Both PvP getters download
        /// it whole.
        /// </summary>
        private DatabaseReference pvpLeaderboardNode;

        /// <summary>
        /// Lets CacheData start CacheRefresher at most once. It is set once and never cleared, so a
        /// later Initialize keeps the first refresher running.
        /// </summary>
        private Coroutine CacheRefresherCoroutine;

        /// <summary>
        /// Replaced with a new instance on every Initialize. Reads validate their results into it,
        /// and saves, listeners and the midnight refresher call SetDirty on its board slots.
        /// </summary>
        public FirebaseDbDataCache DataCache { get; private set; }

        /// <summary>
        /// User id whose friends node has OnFriendsListChanged attached. It is kept so the handler
        /// can be detached from that same path even after the signed-in id changes.
        /// </summary>
        private string registeredUserId;
        /// <summary>
        /// These four fields hold the leaderboard ids the shooting-range listeners were attached
        /// to, captured at registration, and empty means none is attached. Because each id embeds a
        /// day or week, storing it lets the listener be detached from the old period's node after
        /// the date rolls over.
        /// </summary>
        private string registeredDailyLeaderboard;
        private string registeredWeeklyLeaderboard;
        private string registeredGlobalDailyLeaderboard;
        private string registeredGlobalWeeklyLeaderboard;

        /// <summary>
        /// Gate for most public calls. While the user is not signed in, reads answer with null or a
        /// default value and writes only log a warning.
        /// </summary>
        private bool HasAccessToDb
        {
            get { return FirebaseManager.Instance.IsSignedIn; }
        }

        /// <summary>
        /// Save methods that build day or week keys require this besides sign-in, because those
        /// keys come from the synced server time.
        /// </summary>
        private bool HasAccessToServerTime
        {
            get { return DailyChallengeController.isSync; }
        }

        /// <summary>
        /// The order of steps matters. DataCache must exist before CacheData fills it, and the
        /// references must exist before the coroutine and CacheData use them.
        /// RegisterFirebaseDbCallbackEvents waits for sign-in and sync, but CacheData runs at once.
        /// If the user is not signed in yet, its GetFriendsList call only logs and reads nothing.
        /// </summary>
        public void Initialize()
        {
            DataCache = new FirebaseDbDataCache();

            // DefaultInstance uses the app's default Firebase configuration.
            rootNode = FirebaseDatabase.DefaultInstance.RootReference;
            usersNode = rootNode.Child("users");
            profilesNode = rootNode.Child("profiles");
            invitesNode = rootNode.Child("invites");
            facebookUsersNode = rootNode.Child("facebookUsers");
            friendsNode = rootNode.Child("friends");
            dailySocialLeaderboardNode = rootNode.Child("leaderboardSocialDaily");
            weeklySocialLeaderboardNode = rootNode.Child("leaderboardSocialWeekly");
            dailyGlobalLeaderboardNode = rootNode.Child("leaderboardGlobalDaily");
            weeklyGlobalLeaderboardNode = rootNode.Child("leaderboardGlobalWeekly");
            dailyMaps = rootNode.Child("dailyShootingRanges");
            weeklyMaps = rootNode.Child("weeklyShootingRanges");
            // Child accepts a slash-separated path, so this reference points three levels below
            // the root.
            pvpLeaderboardNode = rootNode.Child("PvP/Leaderboards/Deathmatch");
            version = rootNode.Child("androidVersion");

            // Started on CoroutineRunner because this class is not a MonoBehaviour and cannot run
            // coroutines itself.
            CoroutineRunner.Instance.StartCoroutine(RegisterFirebaseDbCallbackEvents());
            CacheData();
        }

        /// <summary>
        /// Attaches ValueChanged listeners to today's and this week's social copy owned by the
        /// current user, and to today's and this week's global boards. Each block runs only while
        /// its stored id is empty, so a second call adds no duplicate handler. The ids come from
        /// server time at the moment of the call.
        /// </summary>
        public void RegisterShootingRangeCallbackEvents()
        {
            if (string.IsNullOrEmpty(registeredDailyLeaderboard))
            {
                // For user u1 the id is the server day string, an underscore and u1. The scores of
                // u1 and u1's friends for that day live under it.
                registeredDailyLeaderboard = MakeDailyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId);
                dailySocialLeaderboardNode.Child(registeredDailyLeaderboard).ValueChanged += OnShootingRangeDailySocialLeaderboardChanged;
            }

            if (string.IsNullOrEmpty(registeredWeeklyLeaderboard))
            {
                registeredWeeklyLeaderboard = MakeWeeklyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId);
                weeklySocialLeaderboardNode.Child(registeredWeeklyLeaderboard).ValueChanged += OnShootingRangeWeeklySocialLeaderboardChanged;
            }

            if (string.IsNullOrEmpty(registeredGlobalDailyLeaderboard))
            {
                registeredGlobalDailyLeaderboard = MakeDailyGlobalShootingRangeLeaderboardId();
                dailyGlobalLeaderboardNode.Child(registeredGlobalDailyLeaderboard).ValueChanged += OnShootingRangeDailyGlobalLeaderboardChanged;
            }

            if (string.IsNullOrEmpty(registeredGlobalWeeklyLeaderboard))
            {
                registeredGlobalWeeklyLeaderboard = MakeWeeklyGlobalShootingRangeLeaderboardId();
                weeklyGlobalLeaderboardNode.Child(registeredGlobalWeeklyLeaderboard).ValueChanged += OnShootingRangeWeeklyGlobalLeaderboardChanged;
            }
        }

        /// <summary>
        /// Detaches each shooting-range listener from the exact node it was attached to, using the
        /// stored id rather than a freshly computed one. It then clears that id so
        /// RegisterShootingRangeCallbackEvents can attach again, possibly to a new day's node.
        /// </summary>
        public void UnregisterShootingRangeCallbackEvents()
        {
            if (!string.IsNullOrEmpty(registeredDailyLeaderboard))
            {
                dailySocialLeaderboardNode.Child(registeredDailyLeaderboard).ValueChanged -= OnShootingRangeDailySocialLeaderboardChanged;
                registeredDailyLeaderboard = string.Empty;
            }

            if (!string.IsNullOrEmpty(registeredWeeklyLeaderboard))
            {
                weeklySocialLeaderboardNode.Child(registeredWeeklyLeaderboard).ValueChanged -= OnShootingRangeWeeklySocialLeaderboardChanged;
                registeredWeeklyLeaderboard = string.Empty;
            }

            if (!string.IsNullOrEmpty(registeredGlobalDailyLeaderboard))
            {
                dailyGlobalLeaderboardNode.Child(registeredGlobalDailyLeaderboard).ValueChanged -= OnShootingRangeDailyGlobalLeaderboardChanged;
                registeredGlobalDailyLeaderboard = string.Empty;
            }

            if (!string.IsNullOrEmpty(registeredGlobalWeeklyLeaderboard))
            {
                weeklyGlobalLeaderboardNode.Child(registeredGlobalWeeklyLeaderboard).ValueChanged -= OnShootingRangeWeeklyGlobalLeaderboardChanged;
                registeredGlobalWeeklyLeaderboard = string.Empty;
            }
        }

        /// <summary>
        /// Coroutine started by Initialize and run again at each server-day rollover by
        /// CacheRefresher. It waits until the user is signed in and the server time is synced,
        /// detaches the listeners it knows of, then attaches OnFriendsListChanged to the current
        /// user's friends node.
        /// </summary>
        public IEnumerator RegisterFirebaseDbCallbackEvents()
        {
            // WaitUntil re-evaluates the lambda once per frame, so this resumes on the first frame
            // both conditions hold.
            yield return new WaitUntil(() => HasAccessToDb && HasAccessToServerTime);

            // Without this detach, every rollover pass would add one more OnFriendsListChanged
            // handler to the same friends node, and each change would be processed several times.
            UnregisterFirebaseDbCallbackEvents();

            registeredUserId = FirebaseManager.Instance.UserId;
            // Attaching raises an initial ValueChanged with the current friends. That refreshes
            // the friends cache soon after sign-in even if the earlier CacheData read was skipped.
            friendsNode.Child(registeredUserId).ValueChanged += OnFriendsListChanged;
        }

        /// <summary>
        /// Detaches the friends listener and the shooting-range listeners from the nodes named by
        /// the stored ids. It is called before re-attaching in RegisterFirebaseDbCallbackEvents.
        /// </summary>
        public void UnregisterFirebaseDbCallbackEvents()
        {
            if (!string.IsNullOrEmpty(registeredUserId))
            {
                friendsNode.Child(registeredUserId).ValueChanged -= OnFriendsListChanged;
            }

            if (!string.IsNullOrEmpty(registeredDailyLeaderboard))
            {
                dailySocialLeaderboardNode.Child(registeredDailyLeaderboard).ValueChanged -= OnShootingRangeDailySocialLeaderboardChanged;
            }

            if (!string.IsNullOrEmpty(registeredDailyLeaderboard))
            {
                weeklySocialLeaderboardNode.Child(registeredWeeklyLeaderboard).ValueChanged -= OnShootingRangeWeeklySocialLeaderboardChanged;
            }

            if (!string.IsNullOrEmpty(registeredGlobalDailyLeaderboard))
            {
                dailyGlobalLeaderboardNode.Child(registeredGlobalDailyLeaderboard).ValueChanged -= OnShootingRangeDailyGlobalLeaderboardChanged;
            }

            if (!string.IsNullOrEmpty(registeredGlobalWeeklyLeaderboard))
            {
                weeklyGlobalLeaderboardNode.Child(registeredGlobalWeeklyLeaderboard).ValueChanged -= OnShootingRangeWeeklyGlobalLeaderboardChanged;
            }
        }

        /// <summary>
        /// Reads profiles/&lt;userID&gt;/dataimage and returns its direct children as key and plain
        /// value pairs. The callback gets null for a blank id, a failed or cancelled read, or a
        /// missing node, so callers must handle null. Unlike GetUser, this does not check sign-in
        /// first.
        /// </summary>
        public void GetProfile(string userID, Action<Dictionary<string, object>> onProfileReceived)
        {
            if (string.IsNullOrEmpty(userID))
            {
                Debug.LogError("Loading user profile - no user ID");
                // In this branch the callback runs synchronously before the method returns. In
                // every other outcome it runs later, on the main thread.
                onProfileReceived(null);
                return;
            }
            // A new dictionary is made per call and filled only inside the queued main-thread
            // action, so each caller receives its own instance.
            Dictionary<string, object> dictionaryObject = new Dictionary<string, object>();
            var childReferenceData = profilesNode.Child(userID).Child("dataimage");
            // ContinueWith may run on a worker thread, so every step that touches Unity objects or
            // the caller's callback is queued to the main thread through Loom.
            childReferenceData.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result != null && task.Result.Exists)
                    {
                        foreach (DataSnapshot child in task.Result.Children)
                        {
                            // GetValue(false) returns plain values without priority data, and
                            // nested objects come back as dictionaries rather than snapshots.
                            dictionaryObject.Add(child.Key, child.GetValue(false));
                        }
                        onProfileReceived(dictionaryObject);
                    }
                    else
                    {
                        if (task.IsFaulted || task.IsCanceled)
                        {
                            Debug.LogError($"Loading profile task faulted");
                        }
                        // A faulted or cancelled task is also completed, so Result is only read
                        // when neither applies.
                        else if (task.Result == null)
                        {
                            Debug.LogError($"Loading profile task returned null result");
                        }
                        else if (!task.Result.Exists)
                        {
                            Debug.LogError($"Loading profile task doesnt exist");
                        }
                        onProfileReceived(null);
                    }
                });
            });
        }

        /// <summary>
        /// Follows the same pattern as GetProfile, but for the metadata child that SaveProfile
        /// writes from MetadataProfile.ToDictionary. A blank id answers null without logging.
        /// </summary>
        public void GetProfileMetadata(string userID, Action<Dictionary<string, object>> callbackProfileMetadata)
        {
            if (string.IsNullOrEmpty(userID))
            {
                callbackProfileMetadata(null);
                return;
            }
            Dictionary<string, object> dictionaryObject = new Dictionary<string, object>();
            // This path must match the metadata path written by SaveProfile, or saved metadata
            // will read back as missing.
            var childReferenceData = profilesNode.Child(userID).Child("metadata");
            childReferenceData.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result != null && task.Result.Exists)
                    {
                        foreach (DataSnapshot child in task.Result.Children)
                        {
                            dictionaryObject.Add(child.Key, child.GetValue(false));
                        }
                        callbackProfileMetadata(dictionaryObject);
                    }
                    else
                    {
                        if (task.IsFaulted || task.IsCanceled)
                        {
                            Debug.LogError($"Loading profile task faulted");
                        }
                        else if (task.Result == null)
                        {
                            Debug.LogError($"Loading profile task returned null result");
                        }
                        else if (!task.Result.Exists)
                        {
                            Debug.LogError($"Loading profile task doesnt exist");
                        }
                        callbackProfileMetadata(null);
                    }
                });
            });
        }

        /// <summary>
        /// Reads users/&lt;id&gt; as JSON into a User with JsonUtility and records it in
        /// DataCache.users before calling back. The caller gets null when the user is not signed
        /// in, the node is missing, or parsing throws. The callback itself may be null.
        /// </summary>
        public void GetUser(string id, Action<FirebaseDbNodes.User> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            usersNode.Child(id).GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        try
                        {
                            DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            // JsonUtility fills only the fields User declares. Stored keys it does
                            // not know, such as extra profile data, are ignored.
                            var user = JsonUtility.FromJson<FirebaseDbNodes.User>(task.Result.GetRawJsonValue());
                            // The cache is updated before the callback runs, so code inside the
                            // callback already sees the new user in DataCache.users.
                            DataCache.users.Validate(id, user);
                            if (callback != null)
                            {
                                callback(user);
                            }
                        }
                        catch (Exception ex)
                        {
                            DDebug.Log("Couldn't deserialize: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            if (callback != null)
                            {
                                callback(null);
                            }
                        }
                    }
                    else
                    {
                        DDebug.Log("GetUser nothing received", LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Friends are stored as child keys, and AddFriend writes true under each one, so only the
        /// keys are kept as ids. The cache is updated in both branches. A missing node stores an
        /// empty list in the cache, but the callback then receives null rather than that empty
        /// list.
        /// </summary>
        public void GetFriendsList(string userId, Action<FirebaseDbNodes.FriendsList> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            friendsNode.Child(userId).GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        var friendsList = new FirebaseDbNodes.FriendsList();
                        // A node holding keys a and b, both set to true, yields friendsIds
                        // containing a and b. The stored values are not inspected.
                        friendsList.friendsIds = task.Result.Children.Select(x => x.Key).ToList();
                        DataCache.friendsList.Validate(friendsList);
                        DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(friendsList);
                        }
                    }
                    else
                    {
                        DDebug.Log("GetFriendsList nothing received", LogTags.firebaseDb);
                        FirebaseDbNodes.FriendsList friendsList = new FirebaseDbNodes.FriendsList();
                        DataCache.friendsList.Validate(friendsList);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Looks up facebookUsers/&lt;facebookUserId&gt;, which SaveFacebookUser sets to the
        /// Firebase user id, and returns its string form. The caller gets null when the user is not
        /// signed in or no mapping exists.
        /// </summary>
        public void GetFacebookUser(string facebookUserId, Action<string> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            facebookUsersNode.Child(facebookUserId).GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        try
                        {
                            DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            // Value is a plain object, and ToString gives its text form whether
                            // the stored value is a string or a number.
                            string user = task.Result.Value.ToString();
                            if (callback != null)
                            {
                                callback(user);
                            }
                        }
                        catch (Exception ex)
                        {
                            DDebug.Log("Couldn't deserialize: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                            if (callback != null)
                            {
                                callback(null);
                            }
                        }
                    }
                    else
                    {
                        DDebug.Log("GetFacebookUser nothing received", LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// These four getters each pick the node for the current server day or week and pass the
        /// matching cache slot's Validate as the cache writer. The id is computed when the getter
        /// is called.
        /// </summary>
        public void GetShootingRangeDailySocialLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
        {
            GetSocialLeaderboard(dailySocialLeaderboardNode.Child(MakeDailyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId)), DataCache.dailyShootingRangeLeaderboard.Validate, callback);
        }

        public void GetShootingRangeWeeklySocialLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
        {
            GetSocialLeaderboard(weeklySocialLeaderboardNode.Child(MakeWeeklyShootingRangeLeaderboardId(FirebaseManager.Instance.UserId)), DataCache.weeklyShootingRangeLeaderboard.Validate, callback);
        }

        public void GetShootingRangeDailyGlobalLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
        {
            GetGlobalLeaderboard(dailyGlobalLeaderboardNode.Child(MakeDailyGlobalShootingRangeLeaderboardId()), DataCache.dailyGlobalShootingRangeLeaderboard.Validate, callback);
        }

        public void GetShootingRangeWeeklyGlobalLeaderboard(Action<FirebaseDbNodes.Leaderboard> callback)
        {
            GetGlobalLeaderboard(weeklyGlobalLeaderboardNode.Child(MakeWeeklyGlobalShootingRangeLeaderboardId()), DataCache.weeklyGlobalShootingRangeLeaderboard.Validate, callback);
        }

        /// <summary>
        /// Needs the friends list first. It takes the list from the cache, adds the current user,
        /// then reads the board node. When the node exists, MakeLeaderboard parses it and
        /// zero-fills missing members. When it does not exist, MakeEmptyLeaderboard builds rows
        /// from user records alone.
        /// </summary>
        public void GetSocialLeaderboard(DatabaseReference leaderboardNode, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            DataCache.friendsList.GetCopy(friendsList =>
                {
                    if (friendsList == null)
                    {
                        friendsList = new FirebaseDbNodes.FriendsList();
                    }
                    // Adding the current user makes the player's own row get zero-filled like a
                    // friend's when the player has no score yet.
                    friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);

                    leaderboardNode.GetValueAsync().ContinueWith(task =>
                    {
                        Loom.QueueOnMainThread(() =>
                        {
                            DDebug.Log("Get scores " + leaderboardNode, LogTags.firebaseDb);
                            if (task.IsCompleted && task.Result != null && task.Result.Exists)
                            {
                                var leaderboardData = task.Result.Children.ToList();
                                MakeLeaderboard(friendsList, leaderboardData, cacheDataValidator, callback);
                            }
                            else
                            {
                                MakeEmptyLeaderboard(friendsList, cacheDataValidator, callback);
                            }
                        });
                    });
                }
            );
        }

        /// <summary>
        /// Unlike the social path, nothing is filtered or padded. Every child of the node is parsed
        /// as a score, and the cache validator runs before the callback.
        /// </summary>
        public void GetGlobalLeaderboard(DatabaseReference leaderboardNode, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            leaderboardNode.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    DDebug.Log("Get global scores " + leaderboardNode, LogTags.firebaseDb);
                    // When the node is missing or the read fails, an empty board is built.
                    if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result != null && task.Result.Exists)
                    {
                        var leaderboardData = task.Result.Children.ToList();
                        MakeGlobalLeaderboard(leaderboardData, cacheDataValidator, callback);
                    }
                    else
                    {
                        MakeGlobalLeaderboard(new List<DataSnapshot>(), cacheDataValidator, callback);
                    }
                });
            });
        }

        /// <summary>
        /// Parses every child of the PvP node as a PvPLeaderboardScore. Unlike the global boards,
        /// nothing is cached, and a missing node or failed read yields null rather than an empty
        /// board.
        /// </summary>
        public void GetPvPGlobalLeaderboard(Action<FirebaseDbNodes.PvPLeaderboard> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            pvpLeaderboardNode.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    DDebug.Log("Get pvp scores " + pvpLeaderboardNode, LogTags.firebaseDb);
                    if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result != null && task.Result.Exists)
                    {
                        var leaderboardData = task.Result.Children.ToList();
                        MakePvPGlobalLeaderboard(leaderboardData, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Downloads the whole PvP node and picks the child whose key equals the current user id,
        /// the key SavePvPLeaderboardScore writes under. Every other outcome reports 0. After the
        /// read the callback is invoked without a null check, so a callback has to be supplied.
        /// </summary>
        public void GetPvPCurrentScore(Action<int> callback)
        {
            int defaultScore = 0;
            
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(defaultScore);
                }
                return;
            }

            pvpLeaderboardNode.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    DDebug.Log("Get pvp scores " + pvpLeaderboardNode, LogTags.firebaseDb);
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        var leaderboardData = task.Result.Children.ToList();
                        
                        Debug.Log("Scores downloaded");
                        if (leaderboardData != null)
                        {
                            // Diagnostic logging only. It runs over every entry but does not
                            // affect the score returned.
                            for (int i = 0; i < leaderboardData.Count; i++)
                            {
                                Debug.LogFormat("Checking {0} with {1}. Value: {2}",
                                    leaderboardData[i].Key, FirebaseManager.Instance.UserId, leaderboardData[i].Value
                                );
                            }
                            
                            // FindIndex returns -1 when no key matches, for instance for a player
                            // who has never saved a PvP score, and that case reports 0.
                            var score = leaderboardData.FindIndex(arg => arg.Key == FirebaseManager.Instance.UserId);
                            if (score == -1)
                            {
                                Debug.Log("Scores doesn't exist");
                                callback(defaultScore);
                            }
                            else
                            {
                                Debug.Log("Score exist");
                                // The entry is parsed in full, but only its score field is passed
                                // on.
                                var leaderboardScore = JsonUtility.FromJson<FirebaseDbNodes.PvPLeaderboardScore>(leaderboardData[score].GetRawJsonValue());
                                Debug.Log("Score: " + leaderboardScore);
                                callback(leaderboardScore.score);
                            }
                        }
                        else
                        {
                            callback(defaultScore);
                        }
                    }
                    else
                    {
                        callback(defaultScore);
                    }
                });
            });
        }

        /// <summary>
        /// The player's entry on the PvP board, under the user's id, in the shape GetPvPGlobalLeaderboard
        /// and GetPvPCurrentScore read; a later save replaces it.
        /// </summary>
        public void SavePvPLeaderboardScore(FirebaseDbNodes.PvPLeaderboardScore score)
        {
            // UpdateChildrenAsync touches only the current user's child, so other players' entries
            // are left as they are. The returned task is not observed, so a failed write produces
            // no log here.
            if (HasAccessToDb && score != null)
            {
                Dictionary<string, object> childUpdates = new Dictionary<string, object>();
                childUpdates[FirebaseManager.Instance.UserId] = score.ToDictionary();

                DDebug.Log("SavePvPLeaderboardScore: " + JsonUtility.ToJson(score), LogTags.firebaseDb);
                pvpLeaderboardNode.UpdateChildrenAsync(childUpdates);
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( score: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Keyed by the server day in dateFormat, the same key SaveDailyMap writes. A value saved
        /// earlier is found only within the same server day. The caller gets null when the user is
        /// not signed in or no map is stored for today.
        /// </summary>
        public void GetDailyMap(Action<string> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            // Unlike the save methods, this does not check that server time is synced before
            // building the key.
            string missionId = GetServerTime().ToString(dateFormat);

            dailyMaps.Child(missionId).GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        string result = task.Result.Value.ToString();
                        if (callback != null)
                        {
                            callback(result);
                        }
                    }
                    else
                    {
                        DDebug.Log("GetDailyMap nothing received", LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Same as GetDailyMap, but keyed by GetServerWeek, so all days of one calendar week within
        /// one year share the stored value.
        /// </summary>
        public void GetWeeklyMap(Action<string> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            string missionId = GetServerWeek();

            weeklyMaps.Child(missionId).GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        string result = task.Result.Value.ToString();
                        if (callback != null)
                        {
                            callback(result);
                        }
                    }
                    else
                    {
                        DDebug.Log("GetWeeklyMap nothing received", LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Returns the stored value as text and leaves parsing to the caller. The caller gets null
        /// when the user is not signed in or the node is empty.
        /// </summary>
        public void GetCurrentBundleVersionCode(Action<string> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            version.GetValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted && task.Result != null && task.Result.Exists)
                    {
                        DDebug.Log("Data received: " + task.Result.GetRawJsonValue(), LogTags.firebaseDb);
                        string result = task.Result.Value.ToString();
                        if (callback != null)
                        {
                            callback(result);
                        }
                    }
                    else
                    {
                        DDebug.Log("Get current bundle version code nothing received", LogTags.firebaseDb);
                        if (callback != null)
                        {
                            callback(null);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Raised once with the current data when attached and again on each change to the user's
        /// friends node. A snapshot that does not exist is ignored.
        /// </summary>
        void OnFriendsListChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                DDebug.LogError("OnFriendsListChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
                return;
            }

            if (args.Snapshot != null && args.Snapshot.Exists)
            {
                var friendsList = new FirebaseDbNodes.FriendsList();
                friendsList.friendsIds = args.Snapshot.Children.Select(x => x.Key).ToList();
                DDebug.Log("OnFriendsListChanged: " + args.Snapshot.GetRawJsonValue(), LogTags.firebaseDb);
                DataCache.friendsList.Validate(friendsList);
                Evt<FirebaseDbNodes.FriendsList>.Dispatch(Events.friendsListChanged, friendsList);
                // Both social boards are marked dirty because their zero-filled rows depend on who
                // the friends are. The global boards do not depend on friends and are left alone.
                DataCache.dailyShootingRangeLeaderboard.SetDirty();
                DataCache.weeklyShootingRangeLeaderboard.SetDirty();
            }
        }

        /// <summary>
        /// Rebuilds the daily social board from the pushed snapshot, with the same friend padding
        /// as GetSocialLeaderboard, stores it in the cache and dispatches it. A snapshot with no
        /// children still goes through MakeLeaderboard, so every friend and the player get a zero
        /// row.
        /// </summary>
        void OnShootingRangeDailySocialLeaderboardChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                DDebug.LogError("OnShootingRangeDailySocialLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
                return;
            }

            DataCache.friendsList.GetCopy(friendsList =>
                {
                    if (friendsList == null)
                    {
                        friendsList = new FirebaseDbNodes.FriendsList();
                    }
                    friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);

                    Action<FirebaseDbNodes.Leaderboard> callback = leaderboard =>
                    {
                        Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeDailySocialLeaderboardChanged, leaderboard);
                    };
                    // The snapshot is turned into a list inside the friends callback, after the
                    // friends list is known, so the padding uses the friends list from that
                    // moment.
                    MakeLeaderboard(friendsList, args.Snapshot.Children.ToList(), DataCache.dailyShootingRangeLeaderboard.Validate, callback);
                }
            );
        }

        /// <summary>
        /// Weekly counterpart of the daily handler. It uses the weekly cache slot and the weekly
        /// event name.
        /// </summary>
        void OnShootingRangeWeeklySocialLeaderboardChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                DDebug.LogError("OnShootingRangeWeeklySocialLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
                return;
            }

            DataCache.friendsList.GetCopy(friendsList =>
                {
                    if (friendsList == null)
                    {
                        friendsList = new FirebaseDbNodes.FriendsList();
                    }
                    friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);

                    Action<FirebaseDbNodes.Leaderboard> callback = leaderboard =>
                    {
                        Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeWeeklySocialLeaderboardChanged, leaderboard);
                    };
                    MakeLeaderboard(friendsList, args.Snapshot.Children.ToList(), DataCache.weeklyShootingRangeLeaderboard.Validate, callback);
                }
            );
        }

        /// <summary>
        /// There is no friends step here. The snapshot's children are parsed straight into a board,
        /// cached, and then dispatched.
        /// </summary>
        void OnShootingRangeDailyGlobalLeaderboardChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                DDebug.LogError("OnShootingRangeDailyGlobalLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
                return;
            }

            Action<FirebaseDbNodes.Leaderboard> callback = leaderboard =>
            {
                Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeDailyGlobalLeaderboardChanged, leaderboard);
            };

            MakeGlobalLeaderboard(args.Snapshot.Children.ToList(), DataCache.dailyGlobalShootingRangeLeaderboard.Validate, callback);
        }

        /// <summary>
        /// Weekly counterpart of the global daily handler.
        /// </summary>
        void OnShootingRangeWeeklyGlobalLeaderboardChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null)
            {
                DDebug.LogError("OnShootingRangeWeeklyGlobalLeaderboardChanged error - " + args.DatabaseError.Message, LogTags.firebaseDb);
                return;
            }

            Action<FirebaseDbNodes.Leaderboard> callback = leaderboard =>
            {
                Evt<FirebaseDbNodes.Leaderboard>.Dispatch(Events.shootingRangeWeeklyGlobalLeaderboardChanged, leaderboard);
            };

            MakeGlobalLeaderboard(args.Snapshot.Children.ToList(), DataCache.weeklyGlobalShootingRangeLeaderboard.Validate, callback);
        }

        /// <summary>
        /// Writes dataimage and metadata in one multi-path update from the root, so both paths
        /// change together or the update fails as a whole. A blank id reports false at once.
        /// metadataProfile must not be null, because ToDictionary is called on it before any check.
        /// </summary>
        public void SaveProfile(string userID, Dictionary<string, object> dataImage, MetadataProfile metadataProfile, Action<bool> callbackSuccess)
        {
            if (string.IsNullOrEmpty(userID))
            {
                callbackSuccess(false);
                return;
            }
            var jsonMetadataProfile = metadataProfile.ToDictionary();
            Dictionary<string, object> childUpdates = new Dictionary<string, object>();
            // In a multi-path update each path's value replaces what was there, so keys absent
            // from dataImage are removed from the stored profile rather than merged.
            childUpdates["/profiles/" + userID + "/dataimage/"] = dataImage;
            childUpdates["/profiles/" + userID + "/metadata/"] = jsonMetadataProfile;

            rootNode.UpdateChildrenAsync(childUpdates).ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    // IsCompleted is also true for faulted tasks, so faulted and cancelled writes
                    // are excluded before reporting success.
                    if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                    {
                        callbackSuccess(true);
                    }
                    else
                    {
                        Debug.LogError($"Saving profile task not completed");
                        callbackSuccess(false);
                    }
                });
            });
        }

        /// <summary>
        /// UpdateChildrenAsync on users/&lt;id&gt; merges, overwriting only the keys in
        /// user.ToDictionary(). A facebookID written by SaveFacebookUser therefore stays unless
        /// that dictionary also contains it.
        /// </summary>
        public void SaveUser(string id, FirebaseDbNodes.User user)
        {
            if (HasAccessToDb && !string.IsNullOrEmpty(id) && user != null)
            {
                usersNode.Child(id).UpdateChildrenAsync(user.ToDictionary());
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + id + " Firebase user: " + user + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Writes the mapping both ways. facebookUsers/&lt;facebookId&gt; holds the Firebase id for
        /// GetFacebookUser, and users/&lt;firebaseId&gt;/facebookID holds the reverse. The two
        /// writes are separate calls, and neither is awaited.
        /// </summary>
        public void SaveFacebookUser(string facebookId, string firebaseId)
        {
            if (HasAccessToDb && !string.IsNullOrEmpty(facebookId) && !string.IsNullOrEmpty(firebaseId))
            {
                facebookUsersNode.Child(facebookId).SetValueAsync(firebaseId);
                usersNode.Child(firebaseId).Child("facebookID").SetValueAsync(facebookId);
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.defaultTag);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( facebook id: " + facebookId + " firebaseId: " + firebaseId + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Fans the score out to every friend's daily copy and to the player's own. For each id f
        /// the path is &lt;date&gt;_f/&lt;currentUser&gt;, so two friends give three paths in one
        /// update under the daily social node. The date argument picks the day, yet the guard still
        /// requires synced server time.
        /// </summary>
        public void SaveShootingRangeDailyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string date)
        {
            if (HasAccessToDb && HasAccessToServerTime && score != null)
            {
                // Marked dirty before the write starts. The ValueChanged listener on the player's
                // own copy will also deliver the new board once the write lands.
                DataCache.dailyShootingRangeLeaderboard.SetDirty();

                DataCache.friendsList.GetCopy(friendsList =>
                {
                    // The building and the write are queued to the main thread whichever thread
                    // GetCopy calls back on.
                    Loom.QueueOnMainThread(() =>
                    {
                        Dictionary<string, object> childUpdates = new Dictionary<string, object>();

                        var scoreData = JsonUtility.ToJson(score);
                        if (friendsList == null)
                        {
                            friendsList = new FirebaseDbNodes.FriendsList();
                        }
                        // The current user is added so the player's own copy,
                        // <date>_<currentUser>, also receives the score.
                        friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);
                        DDebug.Log("load scores of " + friendsList.friendsIds.Count + " users", LogTags.firebaseDb);
                        for (int i = 0; i < friendsList.friendsIds.Count; i++)
                        {
                            string id = MakeDailyShootingRangeLeaderboardId(date, friendsList.friendsIds[i]);
                            // Each path gets its own ToDictionary result. The JSON string made
                            // above is used only for the log.
                            childUpdates[id + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();
                        }
                        DDebug.Log("SaveLeadeboardScore: " + childUpdates.Count + " paths - " + date + " " + scoreData, LogTags.firebaseDb);
                        dailySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                    });
                });
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Weekly counterpart of the daily fan-out. Each path is
        /// &lt;week&gt;_f/&lt;currentUser&gt;, with week taken from the caller, normally a
        /// GetServerWeek string.
        /// </summary>
        public void SaveShootingRangeWeeklyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string week)
        {
            if (HasAccessToDb && HasAccessToServerTime && score != null)
            {
                DataCache.friendsList.GetCopy(friendsList =>
                {
                    DataCache.weeklyShootingRangeLeaderboard.SetDirty();
                    Loom.QueueOnMainThread(() =>
                    {
                        Dictionary<string, object> childUpdates = new Dictionary<string, object>();

                        var scoreData = JsonUtility.ToJson(score);
                        if (friendsList == null)
                        {
                            friendsList = new FirebaseDbNodes.FriendsList();
                        }
                        friendsList.friendsIds.Add(FirebaseManager.Instance.UserId);
                        DDebug.Log("load scores of " + friendsList.friendsIds.Count + " users", LogTags.firebaseDb);
                        for (int i = 0; i < friendsList.friendsIds.Count; i++)
                        {
                            // Keys must match those built by
                            // MakeWeeklyShootingRangeLeaderboardId(userId) from the current week,
                            // or the weekly getter and listener will not see this score.
                            string id = MakeWeeklyShootingRangeLeaderboardId(week, friendsList.friendsIds[i]);
                            childUpdates[id + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();
                        }
                        DDebug.Log("SaveLeadeboardScore: " + childUpdates.Count + " paths - " + week + " " + scoreData, LogTags.firebaseDb);
                        weeklySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                    });
                });
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Writes 1000 generated entries into today's global daily board, each through
        /// SaveMockDailyUserScore, so sign-in and sync are required for any to land. Each entry has
        /// its own mockData_ id and a score drawn by Random.Range(1000, 6000), which for ints gives
        /// 1000 to 5999. Ids are drawn at random, and a repeated id replaces the earlier entry.
        /// </summary>
        public void SaveMockupDataToDb()
        {
            for (int i = 1000; i > 0; i--)
            {
                SaveMockDailyUserScore(new FirebaseDbNodes.LeaderboardScore(
                        "mockData_" + Mathf.CeilToInt(UnityEngine.Random.value * 1000000),
                        UnityEngine.Random.Range(1000, 6000),
                        EnemyNameRandomizer.NextRandomName,
                        EquipmentManager.Instance.GetRandomWeaponWithTier(1).gearName,
                        string.Empty,
                        UnityEngine.Random.Range(1, 16),
                        "time"),
                    GetServerDay());
            }
        }

        /// <summary>
        /// Writes the score under score.userId rather than the signed-in user, in the global daily
        /// board whose key comes from the current server day.
        /// </summary>
        public void SaveMockDailyUserScore(FirebaseDbNodes.LeaderboardScore score, string date)
        {
            if (HasAccessToDb && HasAccessToServerTime && score != null)
            {
                DataCache.dailyShootingRangeLeaderboard.SetDirty();
                Loom.QueueOnMainThread(() =>
                {
                    Dictionary<string, object> childUpdates = new Dictionary<string, object>();

                    var scoreData = JsonUtility.ToJson(score);

                    string id = MakeDailyGlobalShootingRangeLeaderboardId();
                    childUpdates[id + "/" + score.userId] = score.ToDictionary();

                    DDebug.Log("SaveMockLeadeboardScore: " + childUpdates.Count + " paths - " + date + " " + scoreData,
                        LogTags.firebaseDb);
                    dailyGlobalLeaderboardNode.UpdateChildrenAsync(childUpdates);
                });
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Writes only the player's own entry, at &lt;serverDay&gt;_globalDaily/&lt;userId&gt;.
        /// Unlike the social saves there is no fan-out, since all players share one node per day.
        /// </summary>
        public void SaveShootingRangeGlobalDailyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string date)
        {
            if (HasAccessToDb && HasAccessToServerTime && score != null)
            {
                DataCache.dailyShootingRangeLeaderboard.SetDirty();
                Loom.QueueOnMainThread(() =>
                {
                    Dictionary<string, object> childUpdates = new Dictionary<string, object>();

                    var scoreData = JsonUtility.ToJson(score);

                    string id = MakeDailyGlobalShootingRangeLeaderboardId();
                    // The key uses the current server day, the same one
                    // GetShootingRangeDailyGlobalLeaderboard and the registered global listener
                    // read.
                    childUpdates[id + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();

                    DDebug.Log("SaveLeadeboardScore: " + childUpdates.Count + " paths - " + date + " " + scoreData,
                        LogTags.firebaseDb);
                    dailyGlobalLeaderboardNode.UpdateChildrenAsync(childUpdates);
                });
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Weekly counterpart of the global daily save, writing at
        /// &lt;serverWeek&gt;_globalWeekly/&lt;userId&gt;.
        /// </summary>
        public void SaveShootingRangeGlobalWeeklyLeadeboardScore(FirebaseDbNodes.LeaderboardScore score, string week)
        {
            if (HasAccessToDb && HasAccessToServerTime && score != null)
            {
                // Only the weekly global cache slot is marked dirty here.
                DataCache.weeklyGlobalShootingRangeLeaderboard.SetDirty();
                Loom.QueueOnMainThread(() =>
                {
                    Dictionary<string, object> childUpdates = new Dictionary<string, object>();

                    var scoreData = JsonUtility.ToJson(score);

                    string id = MakeWeeklyGlobalShootingRangeLeaderboardId();
                    childUpdates[id + "/" + FirebaseManager.Instance.UserId] = score.ToDictionary();

                    DDebug.Log("SaveLeadeboardScore: " + childUpdates.Count + " paths - " + week + " " + scoreData,
                        LogTags.firebaseDb);
                    weeklyGlobalLeaderboardNode.UpdateChildrenAsync(childUpdates);
                });
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( user id: " + score + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Stores the invitation under invites/&lt;id&gt; and appends the id to the local prefs
        /// list so that CheckAcceptedInvitations can poll it later.
        /// </summary>
        public void SaveInvitation(string id, FirebaseDbNodes.Invitation invitation)
        {
            if (HasAccessToDb && !string.IsNullOrEmpty(id) && invitation != null)
            {
                // SetRawJsonValueAsync replaces the whole node with the serialized invitation,
                // unlike the merge used in SaveUser.
                invitesNode.Child(id).SetRawJsonValueAsync(JsonUtility.ToJson(invitation));

                // A separator goes before each new id, so the string starts with one. From empty,
                // saving a then b gives ";a;b", and Split with RemoveEmptyEntries turns that into
                // a and b.
                ObscuredPrefs.SetString(activeInvitationsPrefsKey, ObscuredPrefs.GetString(activeInvitationsPrefsKey) + activeInvitationsSeparator.First() + id);
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( id: " + id + " invitation: " + invitation + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Stores the id under today's server date, the same key GetDailyMap reads. A second save
        /// on the same day overwrites the first.
        /// </summary>
        public void SaveDailyMap(string missionId)
        {
            if (HasAccessToDb && !string.IsNullOrEmpty(missionId))
            {
                string date = GetServerTime().ToString(dateFormat);
                dailyMaps.Child(date).SetValueAsync(missionId);
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( missioniD: " + missionId + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Stores the id under the current GetServerWeek string, the key GetWeeklyMap reads. A
        /// later save in the same week overwrites it.
        /// </summary>
        public void SaveWeeklyMap(string missionId)
        {
            if (HasAccessToDb && !string.IsNullOrEmpty(missionId))
            {
                string week = GetServerWeek();
                weeklyMaps.Child(week).SetValueAsync(missionId);
            }
            else
            {
                if (!HasAccessToDb)
                {
                    DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                }
                else
                {
                    DDebug.LogError("There are missing arguments ( missioniD: " + missionId + " )", LogTags.firebaseDb);
                }
            }
        }

        /// <summary>
        /// Deletes users/&lt;id&gt; without the sign-in check the other writers use. Only the users
        /// entry is removed; facebookUsers, friends, profiles and leaderboard entries for that id
        /// are untouched.
        /// </summary>
        public void RemoveUser(string id)
        {
            usersNode.Child(id).RemoveValueAsync().ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (task.IsCompleted)
                    {
                        DDebug.Log("User removal completed succesfully", LogTags.firebaseDb);
                    }
                    else
                    {
                        DDebug.Log("User removal failed because: " + task.Exception, LogTags.firebaseDb);
                    }
                });
            });
        }

        /// <summary>
        /// Primes the friends cache with a read that has no callback, then starts the midnight
        /// refresher if it is not already running.
        /// </summary>
        private void CacheData()
        {
            GetFriendsList(FirebaseManager.Instance.UserId, null);
            if (CacheRefresherCoroutine == null)
            {
                CacheRefresherCoroutine = CoroutineRunner.Instance.StartCoroutine(CacheRefresher());
            }
        }

        /// <summary>
        /// Runs for as long as CoroutineRunner keeps it. Each pass records tomorrow's day of the
        /// month from server time and waits until the server date reaches it. It then marks all
        /// four leaderboard caches dirty, re-runs listener registration, and loops.
        /// </summary>
        private IEnumerator CacheRefresher()
        {
            while (true)
            {
                // Each pass first waits for sync, so the day captured next comes from synced
                // server time.
                yield return new WaitUntil(() => DailyChallengeController.isSync);

                // Only the day of the month is compared, so the turn of a month is covered. On day
                // 31 of a 31-day month, adding one day gives 1, and the wait ends when Day reads
                // 1.
                int tomorrow = GetServerTime().Add(new TimeSpan(1, 0, 0, 0, 0)).Day;

                yield return new WaitUntil(() => DailyChallengeController.isSync && GetServerTime().Day == tomorrow);

                //on complete midnight

                DataCache.dailyShootingRangeLeaderboard.SetDirty();
                DataCache.weeklyShootingRangeLeaderboard.SetDirty();
                DataCache.dailyGlobalShootingRangeLeaderboard.SetDirty();
                DataCache.weeklyGlobalShootingRangeLeaderboard.SetDirty();

                // Yielding an IEnumerator makes Unity run it as a nested coroutine, so the next
                // pass begins only after re-registration has finished waiting and attaching.
                yield return RegisterFirebaseDbCallbackEvents();
            }
        }

        /// <summary>
        /// Builds a social board in two stages. First every child of the node is parsed as a
        /// LeaderboardScore. Then each listed id without a parsed score is read from users, and a
        /// zero-score row with that user's name is added. With nobody missing, the validator and
        /// callback run at once; otherwise they run only after all user reads finish.
        /// </summary>
        private void MakeLeaderboard(FirebaseDbNodes.FriendsList friendsList, List<DataSnapshot> leaderboardData, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
        {
            FirebaseDbNodes.Leaderboard leaderboard = new FirebaseDbNodes.Leaderboard();
            leaderboard.scores = new List<FirebaseDbNodes.LeaderboardScore>(leaderboardData.Count);

            List<string> friendsWithNoScores = new List<string>();

            for (int i = 0; i < leaderboardData.Count; i++)
            {
                try
                {
                    // A child that fails to parse is logged and left out, so the board can have
                    // fewer rows than the node has children.
                    leaderboard.scores.Add(JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(leaderboardData[i].GetRawJsonValue()));
                }
                catch (Exception ex)
                {
                    DDebug.Log("Couldn't deserialize: " + leaderboardData[i].GetRawJsonValue(), LogTags.firebaseDb);
                }
            }

            for (int i = 0; i < friendsList.friendsIds.Count; i++)
            {
                // Matching uses the userId field inside each parsed score, not the child key the
                // score is stored under.
                var score = leaderboard.scores.FirstOrDefault(score1 => score1.userId == friendsList.friendsIds[i]);
                if (score == null)
                {
                    friendsWithNoScores.Add(friendsList.friendsIds[i]);
                }
            }

            // For example, with friends a and b plus the current user me, and a stored score for a
            // only, b and me are read from users and the board ends with three rows.
            if (friendsWithNoScores.Count > 0)
            {
                List<Task<DataSnapshot>> tasks = new List<Task<DataSnapshot>>(friendsWithNoScores.Count);
                for (int i = 0; i < friendsWithNoScores.Count; i++)
                {
                    tasks.Add(usersNode.Child(friendsWithNoScores[i]).GetValueAsync());
                }

                // WaitForAllTasksToFinish polls on the Unity frame loop. Its callback still queues
                // through Loom before it reads the task results.
                CoroutineRunner.Instance.StartCoroutine(
                    WaitForAllTasksToFinish(tasks,
                        () =>
                        {
                            Loom.QueueOnMainThread(() =>
                            {
                                DDebug.Log("Friends data to add empty scores received", LogTags.firebaseDb);
                                for (int i = 0; i < tasks.Count(); i++)
                                {
                                    // A failed user read, or a user whose JSON fails to parse, is
                                    // left off the board rather than shown with a zero score.
                                    if (tasks[i].IsCompleted && tasks[i].Result != null && tasks[i].Result.Exists)
                                    {
                                        try
                                        {
                                            DDebug.Log("Data received: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                                            var user = JsonUtility.FromJson<FirebaseDbNodes.User>(tasks[i].Result.GetRawJsonValue());
                                            DataCache.users.Validate(friendsWithNoScores[i], user);
                                            // Object initializer assignments run after the
                                            // constructor, so these name, score and userId values
                                            // replace whatever the constructor set.
                                            var score = new FirebaseDbNodes.LeaderboardScore(string.Empty, 0, string.Empty, string.Empty, string.Empty, 0, string.Empty)
                                            {
                                                name = user.name,
                                                score = 0,
                                                userId = friendsWithNoScores[i]
                                            };
                                            leaderboard.scores.Add(score);
                                        }
                                        catch (Exception ex)
                                        {
                                            DDebug.Log("Couldn't deserialize: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                                        }
                                    }
                                    else
                                    {
                                        DDebug.Log("GetUser task " + i + " failed", LogTags.firebaseDb);
                                    }
                                }
                                // The cache is validated with the board, padded rows included,
                                // before the caller sees it.
                                cacheDataValidator(leaderboard);
                                if (callback != null)
                                {
                                    callback(leaderboard);
                                }
                            });
                        }
                    )
                );
            }
            else
            {
                cacheDataValidator(leaderboard);
                if (callback != null)
                {
                    callback(leaderboard);
                }
            }
        }

        /// <summary>
        /// Parses every child into a score, drops any that fail to parse, then validates the cache
        /// and calls back synchronously. Both happen even when the list is empty.
        /// </summary>
        private void MakeGlobalLeaderboard(List<DataSnapshot> leaderboardData, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
        {
            FirebaseDbNodes.Leaderboard leaderboard = new FirebaseDbNodes.Leaderboard();
            leaderboard.scores = new List<FirebaseDbNodes.LeaderboardScore>(leaderboardData.Count);

            DDebug.Log("leaderboardData.Count is:"+leaderboardData.Count, LogTags.firebaseDb);

            for (int i = 0; i < leaderboardData.Count; i++)
            {
                try
                {
                    leaderboard.scores.Add(JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(leaderboardData[i].GetRawJsonValue()));
                }
                catch (Exception ex)
                {
                    DDebug.Log("Couldn't deserialize: " + leaderboardData[i].GetRawJsonValue(), LogTags.firebaseDb);
                }
            }

            cacheDataValidator(leaderboard);
            if (callback != null)
            {
                callback(leaderboard);
            }
        }
        
        /// <summary>
        /// Same parsing as the global builder, but into PvPLeaderboardScore entries and without any
        /// cache step.
        /// </summary>
        private void MakePvPGlobalLeaderboard(List<DataSnapshot> leaderboardData, Action<FirebaseDbNodes.PvPLeaderboard> callback)
        {
            FirebaseDbNodes.PvPLeaderboard leaderboard = new FirebaseDbNodes.PvPLeaderboard();
            leaderboard.scores = new List<FirebaseDbNodes.PvPLeaderboardScore>(leaderboardData.Count);

            DDebug.Log("[PvP] leaderboardData.Count is:"+leaderboardData.Count, LogTags.firebaseDb);

            for (int i = 0; i < leaderboardData.Count; i++)
            {
                try
                {
                    var leaderboardScore = JsonUtility.FromJson<FirebaseDbNodes.PvPLeaderboardScore>(leaderboardData[i].GetRawJsonValue());
                    leaderboard.scores.Add(leaderboardScore);
                }
                catch (Exception ex)
                {
                    DDebug.Log("Couldn't deserialize: " + leaderboardData[i].GetRawJsonValue(), LogTags.firebaseDb);
                }
            }

            if (callback != null)
            {
                callback(leaderboard);
            }
        }

        /// <summary>
        /// Used when the social node does not exist. Every listed id, the current user included, is
        /// read from users and turned into a zero-score row with that user's name.
        /// </summary>
        private void MakeEmptyLeaderboard(FirebaseDbNodes.FriendsList friendsList, Action<FirebaseDbNodes.Leaderboard> cacheDataValidator, Action<FirebaseDbNodes.Leaderboard> callback)
        {
            DDebug.Log("Didnt't get any friends - add empty scores", LogTags.firebaseDb);
            List<Task<DataSnapshot>> tasks = new List<Task<DataSnapshot>>(friendsList.friendsIds.Count);
            for (int i = 0; i < friendsList.friendsIds.Count; i++)
            {
                tasks.Add(usersNode.Child(friendsList.friendsIds[i]).GetValueAsync());
            }

            CoroutineRunner.Instance.StartCoroutine(
                WaitForAllTasksToFinish(tasks,
                    () =>
                    {
                        Loom.QueueOnMainThread(() =>
                        {
                            FirebaseDbNodes.Leaderboard leaderboard = new FirebaseDbNodes.Leaderboard();
                            DDebug.Log("Friends data to add empty scores received", LogTags.firebaseDb);
                            for (int i = 0; i < tasks.Count(); i++)
                            {
                                if (tasks[i].IsCompleted && tasks[i].Result != null && tasks[i].Result.Exists)
                                {
                                    try
                                    {
                                        DDebug.Log("Data received: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                                        var user = JsonUtility.FromJson<FirebaseDbNodes.User>(tasks[i].Result.GetRawJsonValue());
                                        // Each user read here also refreshes DataCache.users, the
                                        // same as in GetUser.
                                        DataCache.users.Validate(friendsList.friendsIds[i], user);
                                        var score = new FirebaseDbNodes.LeaderboardScore(string.Empty, 0, string.Empty, string.Empty, string.Empty, 0, string.Empty)
                                        {
                                            name = user.name,
                                            score = 0,
                                            userId = friendsList.friendsIds[i]
                                        };
                                        leaderboard.scores.Add(score);
                                    }
                                    catch (Exception ex)
                                    {
                                        DDebug.Log("Couldn't deserialize: " + tasks[i].Result.GetRawJsonValue(), LogTags.firebaseDb);
                                    }
                                }
                                else
                                {
                                    DDebug.Log("GetUser task " + i + " failed", LogTags.firebaseDb);
                                }
                            }
                            cacheDataValidator(leaderboard);
                            if (callback != null)
                            {
                                callback(leaderboard);
                            }
                        });
                    }
                )
            );
            if (callback != null)
            {
                callback(null);
            }
        }

        /// <summary>
        /// Reads every invitation id saved locally and calls back once per invitation whose
        /// accepted flag is set. The callback may run zero or several times, in whatever order the
        /// reads finish. Ids stay in the prefs list after they are checked, so an accepted
        /// invitation is reported again on later calls.
        /// </summary>
        public void CheckAcceptedInvitations(Action<FirebaseDbNodes.Invitation> callback)
        {
            if (!HasAccessToDb)
            {
                DDebug.LogWarning("Db is not available", LogTags.firebaseDb);
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            // The string ";a;b" splits into a and b, because RemoveEmptyEntries drops the empty
            // piece before the leading separator.
            List<string> allActiveInvitationIds = ObscuredPrefs.GetString(activeInvitationsPrefsKey, string.Empty).Split(activeInvitationsSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();

            for (int i = 0; i < allActiveInvitationIds.Count; i++)
            {
                string singleInvitationId = allActiveInvitationIds[i];

                DDebug.Log("Check invite id: " + singleInvitationId, LogTags.firebaseDb);

                invitesNode.Child(singleInvitationId).GetValueAsync().ContinueWith(task =>
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        if (task.IsCompleted && task.Result != null && task.Result.Exists)
                        {
                            // Unlike the other readers, this parse has no try block, so malformed
                            // invitation JSON throws inside the queued action.
                            var invitation = JsonUtility.FromJson<FirebaseDbNodes.Invitation>(task.Result.GetRawJsonValue());
                            if (invitation.accepted)
                            {
                                if (callback != null)
                                {
                                    callback(invitation);
                                }
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Makes the friendship mutual with one update that writes true at
        /// friends/&lt;inviter&gt;/&lt;invitee&gt; and friends/&lt;invitee&gt;/&lt;inviter&gt;.
        /// Once that finishes, each side's current daily and weekly score is copied into the
        /// other's social copy. This way each player appears on the other's board for today and
        /// this week without waiting for a new save.
        /// </summary>
        public void AddFriend(string inviterId, string inviteeId)
        {
            Dictionary<string, object> childUpdates = new Dictionary<string, object>();
            childUpdates[inviterId + "/" + inviteeId] = true;
            childUpdates[inviteeId + "/" + inviterId] = true;
            friendsNode.UpdateChildrenAsync(childUpdates).ContinueWith(addFriendsTask =>
            {
                // The four reads start from the main thread, where the server day and week are
                // computed at that moment.
                if (addFriendsTask.IsCompleted)
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        // Day and week come from current server time, so the copy targets the
                        // boards active when the friendship is written.
                        var today = FirebaseManager.Instance.Db.GetServerDay();
                        var currentWeek = FirebaseManager.Instance.Db.GetServerWeek();

                        var inviterDailyLeaderboardId = MakeDailyShootingRangeLeaderboardId(today, inviterId);
                        var inviteeDailyLeaderboardId = MakeDailyShootingRangeLeaderboardId(today, inviteeId);
                        var inviterWeeklyLeaderboardId = MakeWeeklyShootingRangeLeaderboardId(currentWeek, inviterId);
                        var inviteeWeeklyLeaderboardId = MakeWeeklyShootingRangeLeaderboardId(currentWeek, inviteeId);

                        // Each read fetches one player's own entry in that player's own copy, the
                        // entry every social save writes. For the inviter that is
                        // <day>_inviter/inviter.
                        Task<DataSnapshot> inviterDailyScoreTask = dailySocialLeaderboardNode.Child(inviterDailyLeaderboardId).Child(inviterId).GetValueAsync();
                        Task<DataSnapshot> inviteeDailyScoreTask = dailySocialLeaderboardNode.Child(inviteeDailyLeaderboardId).Child(inviteeId).GetValueAsync();
                        Task<DataSnapshot> inviterWeeklyScoreTask = weeklySocialLeaderboardNode.Child(inviterWeeklyLeaderboardId).Child(inviterId).GetValueAsync();
                        Task<DataSnapshot> inviteeWeeklyScoreTask = weeklySocialLeaderboardNode.Child(inviteeWeeklyLeaderboardId).Child(inviteeId).GetValueAsync();

                        List<Task<DataSnapshot>> tasks = new List<Task<DataSnapshot>>
                        {
                            inviterDailyScoreTask,
                            inviteeDailyScoreTask,
                            inviterWeeklyScoreTask,
                            inviteeWeeklyScoreTask
                        };
                        
                        CoroutineRunner.Instance.StartCoroutine(WaitForAllTasksToFinish(tasks, (() =>
                        {
                            Loom.QueueOnMainThread(() =>
                            {
                                // The variable is given a new dictionary, not cleared. The
                                // friendship update has already been issued, and paths from here
                                // on are relative to the daily social node.
                                childUpdates = new Dictionary<string, object>();

                                if (inviterDailyScoreTask.IsCompleted && inviterDailyScoreTask.Result != null && inviterDailyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        FirebaseDbNodes.LeaderboardScore inviterDailyScore = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviterDailyScoreTask.Result.GetRawJsonValue());
                                        // The inviter's daily score is written at
                                        // <day>_invitee/inviter, placing it in the invitee's
                                        // board.
                                        childUpdates[inviteeDailyLeaderboardId + "/" + inviterId] = inviterDailyScore.ToDictionary();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if (inviteeDailyScoreTask.IsCompleted && inviteeDailyScoreTask.Result != null && inviteeDailyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        FirebaseDbNodes.LeaderboardScore inviteeDailyScore = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviteeDailyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviterDailyLeaderboardId + "/" + inviteeId] = inviteeDailyScore.ToDictionary();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                // Written only when at least one score was found. A player with no
                                // score today gets no copied row, and MakeLeaderboard zero-fills
                                // that player when the board is read.
                                if (childUpdates.Count > 0)
                                {
                                    dailySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                                }
                                
                                // Fresh dictionary for the weekly copies, which go to a different
                                // node from the daily ones above.
                                childUpdates = new Dictionary<string, object>();

                                if (inviterWeeklyScoreTask.IsCompleted && inviterWeeklyScoreTask.Result != null && inviterWeeklyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        FirebaseDbNodes.LeaderboardScore inviterWeeklyScore = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviterWeeklyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviteeWeeklyLeaderboardId + "/" + inviterId] = inviterWeeklyScore.ToDictionary();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if (inviteeWeeklyScoreTask.IsCompleted && inviteeWeeklyScoreTask.Result != null && inviteeWeeklyScoreTask.Result.Exists)
                                {
                                    try
                                    {
                                        FirebaseDbNodes.LeaderboardScore inviteeWeeklyScore = JsonUtility.FromJson<FirebaseDbNodes.LeaderboardScore>(inviteeWeeklyScoreTask.Result.GetRawJsonValue());
                                        childUpdates[inviterWeeklyLeaderboardId + "/" + inviteeId] = inviteeWeeklyScore.ToDictionary();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if (childUpdates.Count > 0)
                                {
                                    weeklySocialLeaderboardNode.UpdateChildrenAsync(childUpdates);
                                }
                            });
                        })));
                    });
                }
            });
        }

        /// <summary>
        /// Id of one player's daily social copy: the date, an underscore and the owner's id, so
        /// date D and owner u1 give D_u1. The owner is the player whose board it is, not the player
        /// who scored.
        /// </summary>
        public string MakeDailyShootingRangeLeaderboardId(string date, string userId)
        {
            return date + "_" + userId;
        }

        /// <summary>
        /// Same shape as the daily id, using the week string. Week 7 of a year Y gives Y-7_u1.
        /// </summary>
        public string MakeWeeklyShootingRangeLeaderboardId(string week, string userId)
        {
            return week + "_" + userId;
        }

        /// <summary>
        /// One shared node per server day for all players, named by the day string followed by
        /// _globalDaily.
        /// </summary>
        public string MakeDailyGlobalShootingRangeLeaderboardId()
        {
            return GetServerDay() + "_globalDaily";
        }

        /// <summary>
        /// One shared node per server week, named by the GetServerWeek string followed by
        /// _globalWeekly.
        /// </summary>
        public string MakeWeeklyGlobalShootingRangeLeaderboardId()
        {
            return GetServerWeek() + "_globalWeekly";
        }

        /// <summary>
        /// This overload and the weekly one below fill in the current server day or week. The
        /// result therefore changes at the server's midnight, or at the Monday week start, read in
        /// UTC.
        /// </summary>
        public string MakeDailyShootingRangeLeaderboardId(string userId)
        {
            return MakeDailyShootingRangeLeaderboardId(GetServerDay(), userId);
        }

        public string MakeWeeklyShootingRangeLeaderboardId(string userId)
        {
            return MakeWeeklyShootingRangeLeaderboardId(GetServerWeek(), userId);
        }

        /// <summary>
        /// Converts Unix seconds to a UTC DateTime. A value of 90 gives 00:01:30 on the epoch day,
        /// and negative values fall before the epoch.
        /// </summary>
        public DateTime TimestampToUtc(Int64 serverTime)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return dtDateTime.AddSeconds(serverTime);
        }

        /// <summary>
        /// Same conversion applied to DailyChallengeController.serverTime. All day and week keys in
        /// this class derive from this value, so they follow the UTC calendar.
        /// </summary>
        public DateTime GetServerTime()
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return dtDateTime.AddSeconds(DailyChallengeController.serverTime);
        }

        public string GetServerDay()
        {
            return GetServerTime().ToString(dateFormat);
        }

        /// <summary>
        /// Week number from a Gregorian calendar with Monday as the first day and the FirstDay
        /// rule. Week 1 is whatever part of the week holds the first day of the year, even a single
        /// day, so numbers can reach 53 or 54. date.Year is the calendar year, so a week spanning
        /// the new year gets two keys. The number is not zero-padded, so week 5 gives the year, a
        /// hyphen and 5.
        /// </summary>
        public string GetServerWeek()
        {
            GregorianCalendar cal = new GregorianCalendar() ;
            var date = GetServerTime();
            var week = cal.GetWeekOfYear(date, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            var result = date.Year + "-" + week;
            return result;
        }

        /// <summary>
        /// Polls once per frame until every task reports IsCompleted, which is also true for
        /// faulted and cancelled tasks, and then calls back. An empty list finishes at the first
        /// check. The callback must inspect each task's own state.
        /// </summary>
        public static IEnumerator WaitForAllTasksToFinish(List<Task<DataSnapshot>> tasks, Action callback)
        {
            yield return new WaitUntil(() =>
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (!tasks[i].IsCompleted)
                    {
                        return false;
                    }
                }
                return true;
            });
            callback();
        }
    }
}

/*
 * Tests for online features that build real game components in code and drive them through frames.
 * OnlineTest supplies the shared helpers: Make and Wire build a component on an inactive object,
 * fill its serialized object references by reflection and then wake it; Await ticks frames until
 * an asynchronous result lands; Click sends OnClick. ShootingRangeTests build ranges, target
 * boards and the tries screen, and Online puts a server clock, server keys and a Firebase user in
 * place before the screen fetches its missions. SocialSignInTests cover Firebase and platform
 * sign-in and cloud save, PvPResultTests feed match results to the rank popup, and
 * PlatformLeaderboardTests post scores and read them back through a view. ShootingRangeTests and
 * SocialSignInTests sign out of Firebase's shared default auth in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Scene helpers for the online jobs: a component made as a scene holds it, its object references filled.
    public abstract class OnlineTest : GameTest
    {
        /// <summary>
        /// Wire pairs these flags with DeclaredOnly and walks the class chain itself, because
        /// GetFields on a derived type does not return private fields declared in its base classes.
        /// Online also uses them to reach GetTimeStamp's private handler.
        /// </summary>
        protected const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// Makes T on an inactive object, gives each serialized GameObject/component field an object of its own
        /// (nested ones too, to the given depth), then activates it, as a loaded scene would.
        protected internal static T Make<T>(int depth = 1) where T : Component
        {
            // The object starts inactive so the component's Awake and OnEnable run only at
            // SetActive(true), after Wire has filled its references.
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            Wire(c, depth);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// Fills each empty serialized reference of c with a new object. Depth counts the further
        /// levels that get wired: Make's default of 1 wires c's own fields and the fields of the
        /// components made for them, but the components made at that second level are left with
        /// their own references empty.
        /// </summary>
        static void Wire(Component c, int depth)
        {
            // Walks from the concrete class up to MonoBehaviour and stops there, so engine base
            // classes are never touched; the null test ends the walk for components that do not
            // derive from MonoBehaviour.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    // Only public fields and fields marked SerializeField are filled; other
                    // private fields keep whatever the component gives them.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // A reference that already holds an object is kept. The second test uses
                    // UnityEngine.Object's overloaded != operator, so a destroyed object counts as
                    // empty and is replaced.
                    if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                    // A GameObject field gets a new, active root object named after the field, and
                    // nothing is added to it.
                    if (f.FieldType == typeof(GameObject))
                        f.SetValue(c, new GameObject(f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform))
                    {
                        // Named after the field but never parented, so each made component sits on
                        // its own root object. It stays inactive until wired so its Awake also
                        // sees filled references.
                        var child = new GameObject(f.Name);
                        child.SetActive(false);
                        // Added before the AlphaIntro itself, so the widget already exists when
                        // the AlphaIntro wakes.
                        if (f.FieldType == typeof(AlphaIntro)) child.AddComponent<UIWidget>(); // the panel it fades
                        var part = child.AddComponent(f.FieldType);
                        // Recursion stops once depth reaches 0; abstract component types and
                        // Transform fields are skipped entirely, since neither can be added as a
                        // new component.
                        if (depth > 0) Wire(part, depth - 1);
                        // The field is assigned before the child wakes, so c already holds the
                        // part by the time the part's Awake and OnEnable run.
                        f.SetValue(c, part);
                        child.SetActive(true);
                    }
                }
            }
        }

        /// Ticks until cond holds, waiting a little between frames: the Firebase stand-in's ContinueWith runs on the pool.
        protected internal static bool Await(Func<bool> cond)
        {
            // Checks cond before each round and gives at most 200 rounds of a 5 ms sleep plus one
            // frame. If cond already holds, no frame runs at all.
            for (int i = 0; i < 200 && !cond(); i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.Tick();
            }
            // Returns the final check rather than throwing, so callers either assert the result or
            // ignore it.
            return cond();
        }

        /// <summary>
        /// SendMessage reaches every component on the button's object that has an OnClick method,
        /// as an input event would.
        /// </summary>
        protected static void Click(Component button)
        {
            button.gameObject.SendMessage("OnClick");
        }
    }

    public class ShootingRangeTests : OnlineTest
    {
        /// <summary>
        /// The score component is wired by Make. The range is set up inactive, with its begin and
        /// end event lists empty so tests can add to them, and no waves. The "targets" object
        /// becomes the range's first child, which the run test reads back with GetChild(0).
        /// </summary>
        internal static ShootingRangeMissionBehaviour MakeRange(out ShootingRangeScore score)
        {
            score = Make<ShootingRangeScore>();
            var go = new GameObject("range");
            go.SetActive(false);
            var range = go.AddComponent<ShootingRangeMissionBehaviour>();
            range.startEvent = "Range.start";
            range.type = ShootingRangeMissionBehaviour.Type.highScore;
            range.countdownDuration = 30f;
            range.sendEventsOnBegin = new List<string>();
            range.sendEventsOnEnd = new List<string>();
            Set(range, "_AllWaves", new ShootingRangeWave[0]);
            new GameObject("targets").transform.parent = go.transform;
            go.SetActive(true);
            return range;
        }

        internal static void MakeDecalPool()
        {
            var go = new GameObject("decals");
            go.SetActive(false);
            // Tests reach the pool afterwards only through DynamicDecalPool.instance.
            go.AddComponent<DynamicDecalPool>()._DecalPrefab = new GameObject("decal");
            go.SetActive(true);
        }

        /// <summary>
        /// One board whose single collider scores the given points. The collider is handed back so
        /// a test can pass the same zone to MakeHit.
        /// </summary>
        internal static AnimatedTargetBoard MakeBoard(float points, out Collider hitZone)
        {
            var go = new GameObject("board");
            go.SetActive(false);
            var board = go.AddComponent<AnimatedTargetBoard>();
            board.animator = go.AddComponent<Animator>();
            board.showOnStart = true;
            hitZone = go.AddComponent<BoxCollider>();
            board.colliders = new List<AnimatedTargetBoard.TargetBoardCollider> { new AnimatedTargetBoard.TargetBoardCollider { collider = hitZone, score = points } };
            go.SetActive(true);
            return board;
        }

        /// <summary>
        /// The order of steps matters: the start event shows the targets, the countdown's end sends
        /// the range's begin events, and only then are the boards made and hit.
        /// </summary>
        [Fact]
        public void Run_TargetsHitAfterTheCountdownAddUpInTheScore()
        {
            var range = MakeRange(out var score);
            range.sendEventsOnBegin.Add("Range.begun");
            int begun = 0;
            Evt.Register("Range.begun", () => begun++);
            MakeDecalPool();
            Assert.False(range.transform.GetChild(0).gameObject.activeSelf);

            Evt.Dispatch("Range.start");
            Assert.True(range.transform.GetChild(0).gameObject.activeSelf);
            Evt.Dispatch("HUDCountdown.COUNTDOWN_FINISHED");
            Assert.Equal(1, begun); // the run's start events, sent once its countdown ends

            var ten = MakeBoard(10f, out var tenZone);
            var twentyFive = MakeBoard(25f, out var twentyFiveZone);
            // One frame lets the newly made boards start before they are hit.
            EngineLoop.Tick();
            ten.MakeHit(1f, new Ray(), tenZone, Vector3.zero, "player");
            twentyFive.MakeHit(1f, new Ray(), twentyFiveZone, Vector3.zero, "player");
            ten.MakeHit(1f, new Ray(), tenZone, Vector3.zero, "player"); // a board already down scores nothing

            // 10 + 25 = 35; the second hit on the ten-point board is not added, and only two hits
            // are recorded.
            Assert.Equal(35f, score.Score);
            Assert.Equal("35", score.scoreLabel.text);
            Assert.Equal(2, range.RecordedHits.Count);
            // The collected errors are joined into the failure message so a failing run shows
            // them.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A board destroyed with a decal on it: when the decal ring comes round to that decal, the hit gets a live one.
        [Fact]
        public void ADecalLostWithItsBoard_IsReplacedWhenTheRingComesRound()
        {
            MakeDecalPool();
            var board = MakeBoard(10f, out _);
            DynamicDecalPool.instance.ShowDecal(Vector3.zero, board.transform);
            // Destroy only takes effect once the frame ends, which is why a frame runs before the
            // pool is used again; the decal parented to the board goes with it.
            UnityEngine.Object.Destroy(board.gameObject);
            EngineLoop.Tick();
            var wall = new GameObject("wall").transform;
            // With the board's decal, twenty decals have now been shown, and the test relies on
            // the next call coming round to the lost slot.
            for (int i = 0; i < 19; i++) DynamicDecalPool.instance.ShowDecal(Vector3.zero, wall);

            Transform decal = DynamicDecalPool.instance.ShowDecal(Vector3.one, wall);
            // A live decal is one that Unity's null check accepts, that was moved to the new
            // point, and that is parented to the wall.
            Assert.True(decal != null && decal.position == Vector3.one && decal.parent == wall);
        }

        /// <summary>
        /// These preferences are set before the screen is made and woken: three tries at most,
        /// twenty hard currency for more, and none left today, so the buy button has something to
        /// sell.
        /// </summary>
        PlayShootingRangeScreen MakeScreen()
        {
            UserPreferences.ShootingRangeMaxTries = 3;
            UserPreferences.ShootingRangeMoreTriesPrice = 20;
            UserPreferences.ShootingRangeTriesLeftDaily = 0;
            return Make<PlayShootingRangeScreen>();
        }

        [Fact]
        public void BuyMoreTries_SpendsHardCurrencyAndRefillsTheDailyTries()
        {
            // With 50 hard currency, one purchase at 20 leaves 30 and refills the tries to the
            // maximum of 3.
            UserPreferences.HardCurrency = 50;
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.buyMoreTriesButton);

            Assert.Equal(30, UserPreferences.HardCurrency);
            Assert.Equal(3, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.Equal("3 / 3", screen.triesLabel.text);
            Assert.Equal("20", screen.moreTriesPriceLabel.text);

            // Tries are already full here, so the balance must stay at 30.
            Click(screen.buyMoreTriesButton); // tries left: the button sells nothing
            Assert.Equal(30, UserPreferences.HardCurrency);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // Friend invites go through Facebook, where nobody is signed in: the first invite's dialog ends cancelled and
        // rewards nothing, the prompt stays; the board's add-friend button asks for a sign-in first, which is refused, and
        // invites nobody; "no, thanks" puts the prompt away for good.
        [Fact]
        public void Invites_ACancelledDialogRewardsNothing_ARefusedSignInInvitesNobody_NoThanksPutsThePromptAway()
        {
            // A popup loader is made before the screen, so the screen can open popups during the
            // invite flow.
            new GameObject("popups").AddComponent<PopupLoader>();
            var screen = MakeScreen();
            int sent = 0;
            EvtDelegate<string> onSent = via => sent++;
            Evt<string>.Register("GameAnalytics.InvitesSent", onSent);
            EngineLoop.Tick();

            Click(screen.inviteFriendsButton);
            Click(screen.addFriendButtonDelegate);
            EngineLoop.Tick(3);
            // The handler comes off the static event before the asserts, so a failing assert
            // cannot leave it registered for later tests.
            Evt<string>.Unregister("GameAnalytics.InvitesSent", onSent);
            Assert.False(screen.HasInvitedFriends);
            Assert.Equal(0, sent);
            Assert.Null(UnityEngine.Object.FindObjectOfType<CurrencyBonusPopup>());

            Click(screen.noInviteButton);
            Assert.True(screen.HasInvitedFriends);
        }

        [Fact]
        public void BuyMoreTries_WithoutEnoughHardCurrency_ChangesNothing()
        {
            // 19 is one short of the price of 20, so neither the balance nor the tries may change.
            UserPreferences.HardCurrency = 19;
            new GameObject("popups").AddComponent<PopupLoader>();
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.buyMoreTriesButton);
            EngineLoop.Tick(3);

            Assert.Equal(19, UserPreferences.HardCurrency);
            Assert.Equal(0, UserPreferences.ShootingRangeTriesLeftDaily);
        }

        /// <summary>
        /// Signs out and marks the network unreachable, so the sign-ins and reachability set by
        /// Online and the screen test do not carry into the next test.
        /// </summary>
        public override void Dispose()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            Application.internetReachability = NetworkReachability.NotReachable;
            base.Dispose();
        }

        // The menu's managers, the server clock at the day, the server's version and day and week maps, and a signed-in
        // Firebase user (none for a null uid).
        static Gun.FirebaseManagment.FirebaseDbHandler Online(DateTime day, string uid, string dailyKey, string weeklyKey)
        {
            new GameObject("coroutines").AddComponent<CoroutineRunner>();
            Resources.Register(GetTimeStamp.configPath, ScriptableObject.CreateInstance<GetTimeStampConfig>());
            var clock = new GameObject("timestamp").AddComponent<GetTimeStamp>();
            var firebase = new GameObject("firebase").AddComponent<Gun.FirebaseManagment.FirebaseManager>();
            EngineLoop.Tick();
            // The day is read as UTC (zero offset) and handed to the private handler along with
            // its Unix seconds, as if the server had answered with that time.
            typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", Fields).Invoke(clock, new object[] { day, new DateTimeOffset(day, TimeSpan.Zero).ToUnixTimeSeconds() });
            var root = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference;
            // The server's version is written as the running build's code. The day's and week's
            // keys go under the paths that GetServerDay and GetServerWeek derive from the clock
            // just set. These writes are not awaited.
            root.Child("androidVersion").SetValueAsync(CurrentBundleVersion.bundleVersionCode);
            root.Child("dailyShootingRanges/" + firebase.Db.GetServerDay()).SetValueAsync(dailyKey);
            root.Child("weeklyShootingRanges/" + firebase.Db.GetServerWeek()).SetValueAsync(weeklyKey);
            if (uid != null)
            {
                Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest(uid);
                // Sign-in state arrives asynchronously, so frames are run until the manager
                // reports it.
                Assert.True(Await(() => firebase.IsSignedIn));
            }
            return firebase.Db;
        }

        /// <summary>
        /// Scene and mission names are the same. The tests' server keys put that name together with
        /// this checkpoint, as in RangeDaily_A.
        /// </summary>
        static ShootingRangeMissionScene Range(string scene, ShootingRangeMissionScene.Type type)
        {
            var range = ScriptableObject.CreateInstance<ShootingRangeMissionScene>();
            range.sceneName = range.missionName = scene;
            range.checkpointName = "A";
            range.missionType = type;
            range.mission = ScriptableObject.CreateInstance<ChallengeMission>();
            // The mission and its scene point at each other, and each mission gets its own empty
            // set and empty enemy and thrower balances.
            range.mission.missionScene = range;
            range.mission.missionSet = ScriptableObject.CreateInstance<ChallengeMissionSet>();
            Set(range.mission, "enemiesBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            Set(range.mission, "throwersBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            return range;
        }

        /// <summary>
        /// Loads the persistent assets the range screen reads: two ranks, the second needing 100;
        /// the given ranges as the shooting range missions; and a gear catalogue whose pistol m1911
        /// is equipped.
        /// </summary>
        static void Assets(params ShootingRangeMissionScene[] ranges)
        {
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = ScriptableObject.CreateInstance<RanksDefinition>();
            assets.ranks.ranks = new List<RanksDefinition.Rank> { new RanksDefinition.Rank(), new RanksDefinition.Rank { valueRequired = 100 } };
            assets.allWorldsMissions = ScriptableObject.CreateInstance<AllChallengeMissions>();
            assets.allWorldsMissions.ShootingRangeMissions.AddRange(ranges);
            var gears = ScriptableObject.CreateInstance<GearItemCollection>();
            foreach (string key in new[] { "m24", "m1911" })
            {
                var weapon = ScriptableObject.CreateInstance<WeaponItem>();
                weapon.itemKey = weapon.gearName = weapon.name = key;
                // Each of the four upgrade lists is set to an empty array rather than left unset.
                foreach (string stat in new[] { "upgradesAccuracy", "upgradesFireRate", "upgradesClipCapacity", "upgradesCooldown" })
                    Set(weapon, stat, new GearItemUpgrade[0]);
                gears.items.Add(weapon);
            }
            var equipment = new GameObject("equipment");
            equipment.SetActive(false);
            Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", gears);
            // The equipment manager is woken only after its private catalogue has been set.
            equipment.SetActive(true);
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
        }

        [Fact]
        public void Play_LoadsTheDaysMissionFromTheServer_AndSpendsATry()
        {
            var daily = Range("RangeDaily", ShootingRangeMissionScene.Type.points);
            // The daily range is listed in the middle, so selecting it depends on the server's key
            // rather than on its place in the list.
            Assets(Range("RangeOther", ShootingRangeMissionScene.Type.points), daily, Range("RangeWeekly", ShootingRangeMissionScene.Type.time));
            Online(new DateTime(2031, 5, 6, 12, 0, 0), "range-uid-1", "RangeDaily_A", "RangeWeekly_A");
            new GameObject("ChallengeBalance").AddComponent<ChallengeBalance>();
            new GameObject("MapView").AddComponent<Gun.Map.MapView>();
            var loader = new GameObject("SceneLoader");
            loader.SetActive(false);
            loader.AddComponent<UIPanel>();
            loader.AddComponent<SceneLoader>().advisor = new GameObject("advisor").AddComponent<Advisor>();
            loader.SetActive(true);
            UserPreferences.WasLastSeenGlobalLeaderboard = true;
            var screen = MakeScreen();
            // Set after MakeScreen, which resets today's tries to 0; playing once should take them
            // from 2 to 1.
            UserPreferences.ShootingRangeTriesLeftDaily = 2;

            // The private weekly mission field becomes non-null once the server's answers have
            // reached the screen.
            Assert.True(Await(() => Get<ShootingRangeMissionScene>(screen, "weeklyMission") != null));
            Assert.Same(daily, PlayShootingRangeScreen.SelectedMission);
            Click(screen.playButton);
            // The load is driven by time, so a little over a second of frames is run before the
            // loaded scene is checked.
            EngineLoop.RunFor(1.1f);

            Assert.Equal(1, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.Equal("1 / 3", screen.triesLabel.text);
            Assert.Same(daily.mission, ChallengeBalance.instance.currentMission);
            Assert.Equal("RangeDaily", SceneLoader.LastLoadedScene);
        }

        // Signed out of Firebase the screen shows the not-signed-in panel, and the friends' board, signed out of Facebook,
        // falls back to the global one once Facebook answers; signed in, it fetches the day's and week's missions and shows
        // the main panel with timers down to the server's midnight (Tuesday noon: 12 h) and next Monday's (5 days 12 h).
        [Fact]
        public void Screen_SignedOutShowsItsPanel_FriendsFallBackToGlobal_SignedInShowsTheMissionsAndTimers()
        {
            var daily = Range("RangeDaily", ShootingRangeMissionScene.Type.points);
            Assets(daily, Range("RangeWeekly", ShootingRangeMissionScene.Type.time));
            Online(new DateTime(2031, 5, 6, 12, 0, 0), null, "RangeDaily_A", "RangeWeekly_A");
            // Reachability is switched on only after Online, before the screen is made.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            var screen = MakeScreen();
            EngineLoop.Tick();
            Assert.True(screen.notSignedInPanelEnabler.gameObject.activeSelf);
            Assert.False(screen.mainPanelEnabler.gameObject.activeSelf);

            Click(Get<UIButtonDelegate>(screen.globalFriendsToggle, "secondButton"));
            EngineLoop.Tick(2);
            Assert.True(screen.globalFriendsToggle.Value);
            Assert.False(screen.dailyLeaderboard.ShowFriends);
            Assert.True(UserPreferences.WasLastSeenGlobalLeaderboard);

            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("range-uid-2");
            // The screen switches panels by itself when the Firebase user signs in later; Await
            // runs frames until it does.
            Assert.True(Await(() => screen.mainPanelEnabler.gameObject.activeSelf));
            Assert.False(screen.notSignedInPanelEnabler.gameObject.activeSelf || screen.initializingPanelEnabler.gameObject.activeSelf);
            Assert.Same(daily, PlayShootingRangeScreen.SelectedMission);
            // Parses an "h:m:s" label into seconds; "12:00:00" gives 12 * 3600 = 43200. Both
            // ranges allow five seconds for wall time spent in Await, and 132 h is 5 days 12 h.
            Func<UILabel, int> secondsLeft = label => { int[] t = Array.ConvertAll(label.text.Split(':'), int.Parse); return t[0] * 3600 + t[1] * 60 + t[2]; };
            Assert.InRange(secondsLeft(screen.dailyTimer), 12 * 3600 - 5, 12 * 3600);
            Assert.InRange(secondsLeft(screen.weeklyTimer), 132 * 3600 - 5, 132 * 3600);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void Play_WithNoTriesLeft_StartsNothing()
        {
            // MakeScreen leaves no tries for today, so Play must not bring the count below 0.
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.playButton);
            EngineLoop.Tick(3);

            Assert.Equal(0, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

namespace Gun.Tests
{
    public class SocialSignInTests : OnlineTest
    {
        /// <summary>
        /// Starts each test signed out, whatever the shared default auth was left with.
        /// </summary>
        public SocialSignInTests() { Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut(); }

        /// <summary>
        /// Kept so Dispose can destroy the manager this test made.
        /// </summary>
        Gun.FirebaseManagment.FirebaseManager made;

        public override void Dispose()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            // DestroyImmediate runs the teardown now rather than at a frame's end, before
            // base.Dispose.
            if (made != null) UnityEngine.Object.DestroyImmediate(made.gameObject); // its OnDestroy leaves the auth's StateChanged
            base.Dispose();
        }

        /// <summary>
        /// Makes the coroutine runner and GetTimeStamp before the Firebase manager, then runs a
        /// frame to wake them. Unlike Online, no server time is ever set here.
        /// </summary>
        Gun.FirebaseManagment.FirebaseManager MakeFirebase()
        {
            new GameObject("coroutines").AddComponent<CoroutineRunner>();
            new GameObject("timestamp").AddComponent<GetTimeStamp>();
            made = new GameObject("firebase").AddComponent<Gun.FirebaseManagment.FirebaseManager>();
            EngineLoop.Tick();
            return made;
        }

        [Fact]
        public void FirebaseSignIn_AnonymousFailsWithoutAServer_ASignedInUserIsWrittenToTheTree()
        {
            var firebase = MakeFirebase();
            bool? anonymous = null;
            firebase.SignIn(Gun.FirebaseManagment.FirebaseManager.SignInMode.anonymous, resultHandler: ok => anonymous = ok);
            // The facebook mode is given an empty token.
            firebase.SignIn(Gun.FirebaseManagment.FirebaseManager.SignInMode.facebook, "", ok => Assert.False(ok)); // no token
            Assert.True(Await(() => anonymous.HasValue));
            Assert.False(anonymous.Value);
            Assert.False(firebase.IsSignedIn);

            string signedInId = null;
            EvtDelegate<string> onSignIn = id => signedInId = id;
            Evt<string>.Register(Gun.FirebaseManagment.FirebaseManager.SIGN_IN_EVENT, onSignIn);
            // The platform user's name is set before Firebase signs in; the manager then carries
            // that name as its username and into users/uid-1/name.
            Social.TestSignIn("Marksman");
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("uid-1");
            Await(() => firebase.IsSignedIn);
            Evt<string>.Unregister(Gun.FirebaseManagment.FirebaseManager.SIGN_IN_EVENT, onSignIn);

            Assert.True(firebase.IsSignedIn);
            Assert.Equal("uid-1", signedInId);
            Assert.Equal("Marksman", firebase.Username);
            // Result blocks until the database read completes.
            var stored = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("users/uid-1/name").GetValueAsync().Result;
            Assert.Equal("Marksman", stored.Value);
        }

        [Fact]
        public void CloudSave_NeedsAFirebaseUser_ThenFindsNothingStored_AndCannotPushWithoutServerTime()
        {
            var go = new GameObject("synchro");
            go.SetActive(false);
            // The bridge is added before the synchro on the same inactive object, and both wake
            // together.
            go.AddComponent<Galnovia.dataSynchro.FirebaseSynchroBridge>();
            var synchro = go.AddComponent<Galnovia.dataSynchro.PersistentDataSynchro>();
            go.SetActive(true);
            var firebase = MakeFirebase();
            var results = new List<Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult>();

            // Each result callback appends to results, so the list records the outcomes in the
            // order they arrive. This first call runs before any Firebase user exists.
            synchro.SynchronizeData(results.Add, 7f);
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("uid-2");
            Assert.True(Await(() => firebase.IsSignedIn));
            synchro.SynchronizeData(results.Add, 7f);
            // The second synchronization answers asynchronously, so frames are run until two
            // results are in.
            Assert.True(Await(() => results.Count == 2));
            UserPreferences.SoftCurrency = 1234;
            // This push finds no server time, since this test never sets one; its result is
            // expected without waiting.
            synchro.PushAppDataToExternalDataStore(results.Add, 7f);

            Assert.Equal(new[] {
                Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult.failedExternalStorageNotAvailable,
                Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult.neverPlayedBefore,
                Galnovia.dataSynchro.PersistentDataSynchro.SynchroResult.failedNoTimestamp }, results);
            // The failed push wrote nothing under the user's profile.
            Assert.False(Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("profiles/uid-2").GetValueAsync().Result.Exists);
        }

        [Fact]
        public void ConnectButton_ShownWhileSignedOut_FailedClickHidesIt_HiddenOnceSignedIn()
        {
            new GameObject("popups").AddComponent<PopupLoader>();
            var go = new GameObject("connect");
            go.SetActive(false);
            var widget = go.AddComponent<UIWidget>();
            var button = go.AddComponent<SocialConnectButton>();
            // The private icon is set before activation so the button wakes with it.
            Set(button, "icon", new GameObject("icon").AddComponent<UISprite>());
            go.SetActive(true);
            Assert.Equal(1f, widget.alpha);

            Click(button);
            EngineLoop.Tick(5);
            Assert.False(SocialManager.IsSignedIn);
            Assert.Equal(0f, widget.alpha);

            Social.TestSignIn("Marksman");
            // Deactivating and reactivating runs OnDisable and OnEnable again, so the button
            // rereads the sign-in state.
            go.SetActive(false);
            go.SetActive(true);
            Assert.Equal(0f, widget.alpha);
        }

        [Fact]
        public void SocialSignIn_SignedOut_BothFail_AndASilentRetryAsksNoMore()
        {
            MakeFirebase();
            bool? social = null, firebase = null;
            SocialManager.SignIn(ok => social = ok, ok => firebase = ok);
            // The platform result is already set by the time the Firebase result arrives, so only
            // the latter is awaited.
            Assert.True(Await(() => firebase.HasValue)); // anonymous Firebase sign-in: no server
            Assert.False(social.Value);
            Assert.False(firebase.Value);
            Assert.False(SocialManager.isUsingService);

            Social.TestSignIn("Marksman"); // the player turned the service down: silent mode leaves it alone
            // The third argument asks for the silent mode; its platform result is checked without
            // waiting.
            SocialManager.SignIn(ok => social = ok, ok => firebase = ok, true);
            Assert.False(social.Value);
            Assert.False(SocialManager.isUsingService);
        }

        [Fact]
        public void SocialSignIn_SignedInByTest_ReportsTrue_FirebaseNeedsTheCredentialServer_EventsCount()
        {
            // Event counts live on the platform's shared instance and persist across tests, so the
            // baselines are read first and the asserts compare with at least the expected
            // increase.
            var events = GooglePlayGames.PlayGamesPlatform.Instance.Events;
            string spent = SocialManager.GetEventId(SocialManager.Events.softSpent), earned = SocialManager.GetEventId(SocialManager.Events.hardEarned);
            ulong spentBefore = events.GetCount(spent), earnedBefore = events.GetCount(earned);
            MakeFirebase();
            // Set before sign-in so the later drop from 100 to 60 counts as 40 spent.
            UserPreferences.SoftCurrency = 100;
            Social.TestSignIn("Marksman", "p-7");
            bool? social = null, firebase = null;

            SocialManager.SignIn(ok => social = ok, ok => firebase = ok);
            Assert.True(social.Value);
            Assert.True(SocialManager.isUsingService);
            Assert.True(Await(() => firebase.HasValue));
            Assert.False(firebase.Value); // the custom credential is asked of a server there is none of

            UserPreferences.SoftCurrency = 60;
            UserPreferences.HardCurrency += 3;
            Assert.True(events.GetCount(spent) >= spentBefore + 40);
            Assert.True(events.GetCount(earned) >= earnedBefore + 3);
        }
    }
}

namespace Gun.Tests
{
    /// Job 8 from PvPRankProgressPopup.SetData, the call the deathmatch's DisplaySummary makes with the match's medals:
    /// the photon lobby and match scene are not built here.
    public class PvPResultTests : OnlineTest
    {
        /// <summary>
        /// Builds what the popup needs: a popup loader, a gear catalogue holding a medkit and a
        /// spotter, a map, and an equipment manager woken only after its private catalogue is set.
        /// The popup is then wired and given three rank reward views.
        /// </summary>
        PvPRankProgressPopup MakePopup()
        {
            new GameObject("popups").AddComponent<PopupLoader>();
            var gears = ScriptableObject.CreateInstance<GearItemCollection>(); // the rank rewards name the medkit and spotter
            foreach (var item in new GearItem[] { ScriptableObject.CreateInstance<GearItem>(), ScriptableObject.CreateInstance<SpotterItem>() })
            {
                // The SpotterItem is named "spotter" and the plain GearItem "medkit".
                item.itemKey = item.gearName = item.name = item is SpotterItem ? "spotter" : "medkit";
                gears.items.Add(item);
            }
            new GameObject("UIMap").AddComponent<UIMap>();
            var equipment = new GameObject("equipment");
            equipment.SetActive(false);
            Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", gears);
            equipment.SetActive(true);
            var popup = Make<PvPRankProgressPopup>();
            Set(popup, "rankRewards", new List<Gun.PvP.PvPRankReward> { Make<Gun.PvP.PvPRankReward>(), Make<Gun.PvP.PvPRankReward>(), Make<Gun.PvP.PvPRankReward>() });
            return popup;
        }

        [Fact]
        public void MatchResult_WinAddsMedalsAndGold_LossTakesMedals()
        {
            UserPreferences.PvPScore = 60; // Bronze IV: 50 to 120
            UserPreferences.SoftCurrency = 0;
            var popup = MakePopup();

            // Three seconds of frames run before the saved values are read. A win of 25 medals
            // from 60 gives 85, inside the same rank, so no reward is taken, and 525 gold is added
            // to 0.
            popup.SetData(25, 525, 0);
            EngineLoop.RunFor(3f);
            Assert.Equal(85, UserPreferences.PvPScore);
            Assert.Equal(525, UserPreferences.SoftCurrency);
            Assert.Equal(85, UserPreferences.PvPMaxScore);
            Assert.Equal("", UserPreferences.PvPRewardsTaken);

            // Losing 5 medals from 85 gives 80; the maximum stays at the 85 reached before.
            popup.SetData(-5, 525, 0);
            EngineLoop.RunFor(3f);
            Assert.Equal(80, UserPreferences.PvPScore);
            Assert.Equal(85, UserPreferences.PvPMaxScore);
            Assert.Equal(1, Gun.PvP.PvPRankManager.Instance.GetCurrentRankNum());
        }

        [Fact]
        public void Promotion_CapsAtTheNextLeague_AndItsRewardIsClaimedOnce()
        {
            UserPreferences.PvPScore = 100;
            var popup = MakePopup();

            // 100 + 40 = 140, which the popup caps at 120.
            popup.SetData(40, 525, 0);
            EngineLoop.RunFor(3f);
            Assert.Equal(120, UserPreferences.PvPScore); // capped at Bronze III's 120
            Assert.Equal(2, Gun.PvP.PvPRankManager.Instance.GetCurrentRankNum());
            Assert.Equal("1;", UserPreferences.PvPRewardsTaken);
            Assert.Equal("RANK UP!", Get<UILabel>(popup, "rankProgressLabelTop").text);

            // Starting again at 110, 110 + 15 = 125 is capped to 120 once more, and the claimed
            // rewards stay "1;".
            UserPreferences.PvPScore = 110; // demoted, then promoted again
            popup.SetData(15, 525, 0);
            EngineLoop.RunFor(3f);
            Assert.Equal(120, UserPreferences.PvPScore);
            Assert.Equal("1;", UserPreferences.PvPRewardsTaken);
            Assert.True(Get<GameObject>(popup, "rewardsAlreadyClaimed").activeSelf);
        }
    }
}

namespace Gun.Tests
{
    public class PlatformLeaderboardTests : OnlineTest
    {
        LeaderboardView MakeView()
        {
            // The row template holds four labels and a rank icon, all found by the view's rows
            // through the fields set here.
            var prefab = new GameObject("scoreView");
            prefab.SetActive(false);
            var row = prefab.AddComponent<LeaderboardScoreView>();
            foreach (string label in new[] { "placeLabel", "nameLabel", "scoreLabel", "rankLevelLabel" })
            {
                var child = new GameObject(label);
                child.transform.parent = prefab.transform;
                Set(row, label, child.AddComponent<UILabel>());
            }
            var icon = new GameObject("rankIcon");
            icon.transform.parent = prefab.transform;
            row.rankIcon = icon.AddComponent<UITexture>();
            var view = Make<LeaderboardView>();
            view.scoreViewPrefab = prefab;
            view.scoreBatchSize = 10;
            // Moving the loading circle under the content makes it child 0 there, so a view with
            // no rows has exactly one child.
            view.loadingCircle.transform.parent = view.content.transform;
            return view;
        }

        static LeaderboardScoreView Row(LeaderboardView view, int i) // child 0 is the circle
        {
            return view.content.transform.GetChild(i).GetComponent<LeaderboardScoreView>();
        }

        [Fact]
        public void SignedOut_NothingIsPosted_TheViewKeepsItsCircle_SignedInLaterOnlyThePlayersEmptyRow()
        {
            // Posted while signed out.
            LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, 12);
            var view = MakeView();
            view.ResetView();
            EngineLoop.Tick(10);
            Assert.True(view.loadingCircle.activeSelf);
            Assert.Equal(1, view.content.transform.childCount);

            Social.TestSignIn("Marksman");
            view.ResetView();
            EngineLoop.Tick(10);
            Assert.False(view.loadingCircle.activeSelf);
            Assert.Equal(2, view.content.transform.childCount);
            // After signing in, the player's row has an empty score, so the score posted while
            // signed out did not come back.
            Assert.Equal("", Row(view, 1).scoreLabel.text);
        }

        [Fact]
        public void SignedIn_EachMissionsLifetimeKillsArePosted_AndComeBackInTheKillsView()
        {
            Social.TestSignIn("Marksman");
            var score = new GameObject("score").AddComponent<ScoreManager>();
            foreach (int kills in new[] { 5, 7 }) // two missions' results
            {
                // killCount is private and set by reflection. Two results of 5 and 7 kills with
                // one headshot each add up to 12 kills and 2 headshots.
                Set(score, "killCount", kills);
                score.headshotKillCount = 1;
                score.RefreshLastResults();
            }
            // Posting 3 after 12 leaves the board at 12.
            LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, 3); // a lower score keeps the best
            var view = MakeView();

            view.ResetView();
            EngineLoop.Tick(10);

            Assert.False(view.loadingCircle.activeSelf);
            Assert.Equal(2, view.content.transform.childCount); // the circle and the player's row
            var row = Row(view, 1);
            Assert.Equal("1.", row.placeLabel.text);
            Assert.Equal("12", row.scoreLabel.text);
            view.leaderboard = LeaderboardManager.Leaderboards.lifetimeHeadshots;
            view.ResetView();
            EngineLoop.Tick(10);
            Assert.Equal("2", Row(view, 1).scoreLabel.text);
            // This reads the row taken before switching to the headshots board.
            Assert.Equal(Localization.Get("leaderboardLocalUser"), row.nameLabel.text);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

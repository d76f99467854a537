using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gun.PvP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Gun.Tests
{
    /// Job 8, PvP deathmatch: the PvP screen's start button connects, the lobby fills with bots and the map loads; on the map
    /// (built by the test, as are the lobby's ready list and the bundles' popups) the round runs to its clock and the result.
    public class PvPMatchTests : OnlineTest
    {
        readonly List<string> scenes = new List<string>();

        bool withMap; // the lobby's and the map's objects are built (the match tests), or none (the start test)
        BulletEmitter emitter;

        public PvPMatchTests()
        {
            SceneManager.SceneBuilder = name =>
            {
                scenes.Add(name);
                if (withMap && name == "PvPLobby") Lobby();
                else if (withMap && name.StartsWith("PvP_")) Map();
                else Scenes.Build(name);
            };
            // The persistent managers of the first scene, without its controller (which would go on to the splash).
            Scenes.Build(Scenes.First);
            Object.DestroyImmediate(GameObject.Find("UI Root"));
            PersistentDataAccessors.EquipItemToSlot("weapon", "ak-47"); // as the tutorial leaves them
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            BundleDownloadManager.Instance.StartCoroutine(BundleDownloadManager.Instance.Initialize()); // as the first scene does
            EngineLoop.RunInitializeOnLoadMethods(typeof(PhotonMultiplayerManager).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public override void Dispose()
        {
            SceneManager.SceneBuilder = null;
            EngineLoop.FrameDeltaTime = 1f / 30f;
            AssetBundles.AssetBundleManager.AssetSource = null;
            Application.internetReachability = NetworkReachability.NotReachable;
            // The managers unregister their static event listeners when destroyed; a reset alone would leave them listening.
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            EngineLoop.Tick();
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            base.Dispose();
        }

        static ChallengeMission PvPMap(string scene, ChallengeMissionSet set)
        {
            var mission = ScriptableObject.CreateInstance<ChallengeMission>();
            mission.missionType = ChallengeMission.Type.pvp_sniper;
            mission.energyRequired = 0;
            mission.missionSet = set;
            mission.missionScene = ScriptableObject.CreateInstance<MissionScene>();
            mission.missionScene.missionName = mission.missionScene.sceneName = scene;
            mission.globalBalance = ScriptableObject.CreateInstance<BalanceGlobal>();
            mission.globalBalance.CreateInit(); // as the asset's serialized lists leave it
            Set(mission, "enemiesBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            Set(mission, "throwersBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            return mission;
        }

        /// The PvP screen of the main menu: its labels, bar, badge, three reward slots and buttons.
        static PvPMainScreenController Screen()
        {
            var go = new GameObject("PvPMainScreen");
            go.SetActive(false);
            var screen = go.AddComponent<PvPMainScreenController>();
            foreach (string label in new[] { "rankName", "medalsTotal", "medalsToNext", "badgeLabel" }) Set(screen, label, Make<UILabel>());
            Set(screen, "progressBar", Make<UIProgressBar>());
            Set(screen, "badge", Make<UISprite>());
            Set(screen, "rewards", Enumerable.Range(0, 3).Select(i => Make<PvPRankReward>()).ToList());
            Set(screen, "startMatch", Make<UIButtonDelegate>());
            Set(screen, "leagues", Make<UIButtonDelegate>());
            go.SetActive(true);
            return screen;
        }

        /// The lobby scene's ready list: it lives on through the map's load (the scene keeps it) until the match begins.
        void Lobby()
        {
            var lobby = Adopt(Make<MultiplayerLobbyPlayerInfo>());
            Set(lobby, "players", Enumerable.Range(0, 4).Select(i => Adopt(Make<MultiplayerLobbyEntry>(), lobby)).ToList());
            Object.DontDestroyOnLoad(lobby.gameObject);
            IconRig();
        }

        /// What renders the players' weapon icons (the lobby's and the map's).
        static void IconRig()
        {
            new GameObject("GearLoader").AddComponent<GearLoader>();
            var preview = new GameObject("GearPreview");
            preview.SetActive(false);
            GameObject icons2D = Child(preview, "2D");
            icons2D.AddComponent<UITexture>(); // the icon and its glow
            icons2D.AddComponent<UITexture>();
            GearPreview previewer = preview.AddComponent<GearPreview>();
            Set(previewer, "_Preview2D_GO", icons2D);
            foreach (string f in new[] { "_Preview2D_Loader", "_Preview2D_RetryButton", "_Preview3D_GO", "_Preview3D_ModelParent", "_Preview3D_Shadow" })
                Set(previewer, f, Child(preview, f));
            preview.SetActive(true);
            Set(new GameObject("GearPreviewMeister").AddComponent<GearPreviewMeister>(), "_GearPreviewPrefab", preview);
            var icons = Make<GearIconsStore>(0);
            Set(icons, "_ParentForScreenshot", icons.transform);
            var glow = new GameObject("GlowRenderer");
            glow.SetActive(false);
            Set(glow.AddComponent<GlowRenderer>(), "blurShader", Shader.Find("Blur"));
            glow.SetActive(true);
        }

        /// Puts the objects Make gave the component's fields (and the component itself) under one root, as a scene's hierarchy has them.
        static T Adopt<T>(T c, Component parent = null) where T : Component
        {
            foreach (FieldInfo f in typeof(T).GetFields(Fields))
                if (f.GetValue(c) is Component part) part.transform.SetParent(c.transform, false);
                else if (f.GetValue(c) is GameObject go) go.transform.SetParent(c.transform, false);
            if (parent != null) c.transform.SetParent(parent.transform, false);
            return c;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// A rival's body on the map: head and body boxes pointing at it, its rifle, its scope's glint.
        static GameObject Soldier()
        {
            var prefab = new GameObject("Sniper");
            prefab.SetActive(false);
            prefab.AddComponent<SimpleHitController>();
            prefab.AddComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            Enemy enemy = prefab.AddComponent<Enemy>();
            enemy.customBalance = true;
            enemy.balance = MissionSceneTest.EnemyBalance(10f); // its balance asset: 10 hp, 1 for the rest
            prefab.AddComponent<EnemyShooting>();
            prefab.AddComponent<Fx_MuzzleFlash>();
            foreach (var part in new[] { ("EnemyHead", 1.8f), ("Enemy", 1f) })
            {
                GameObject go = Child(prefab, part.Item1);
                go.transform.localPosition = new Vector3(0f, part.Item2, 0f);
                go.tag = part.Item1;
                go.layer = LayerMask.NameToLayer("Enemies");
                go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                go.AddComponent<EnemyPointer>().enemyPointer = enemy;
            }
            Child(prefab, "Scope").AddComponent<SniperScopeFlashingController>();
            return prefab;
        }

        /// The map scene: the player's post with his rifle, the PvP wave of rival snipers on ten posts across the yard,
        /// their health bars, the match clock, the HUD and the deathmatch rules with their PhotonView.
        void Map()
        {
            IconRig();
            new GameObject("ScoreManager").AddComponent<ScoreManager>();
            MissionSceneTest.MakeBulletsPool();
            new GameObject("EnemiesPool").AddComponent<EnemiesPool>();
            new GameObject("Player container").AddComponent<EnemySwapPrefabs>();
            new GameObject("Dynamic");

            // The player's rig, as far as the match reads it: his camera, body, sight and the rifle's projectiles.
            var map = new GameObject("Map");
            map.SetActive(false);
            GameObject managers = Child(map, "PlayerManager");
            AmbientSoundManager sounds = managers.AddComponent<AmbientSoundManager>(); // its music, quiet here
            sounds.enabled = false;
            foreach (FieldInfo f in typeof(AmbientSoundManager).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
                f.SetValue(sounds, Child(managers, f.Name).AddComponent<AudioSource>());
            sounds.gameAmbient.Add(new AudioClip());
            sounds.metroAmbient.Add(new AudioClip());
            var manager = managers.AddComponent<PlayerManager>();
            manager.balance = ScriptableObject.CreateInstance<BalanceGlobal>();
            manager.balance.CreateInit();
            var player = Child(map, "Player");
            player.tag = "Player";
            PlayerSoundSet voice = ScriptableObject.CreateInstance<PlayerSoundSet>();
            foreach (FieldInfo f in typeof(PlayerSoundSet).GetFields().Where(f => f.FieldType == typeof(SoundAsset[])))
                f.SetValue(voice, new[] { ScriptableObject.CreateInstance<SoundAsset>() });
            Set(voice, "headshotTauntChance", 0f);
            Set(voice, "killTauntChance", 0f);
            player.AddComponent<PlayerHealth>().playerSoundSet = voice;
            player.AddComponent<CameraAnimations>().finalKillCamEnabled = false;
            player.AddComponent<CameraRecoil>();
            player.AddComponent<CameraShaker>();
            player.AddComponent<ProjectileHitResolver>();
            emitter = player.AddComponent<BulletEmitter>();
            player.AddComponent<Fx_MuzzleFlash>();
            PlayerWeapon weapon = player.AddComponent<PlayerWeapon>();
            GameObject eye = Child(player, "Camera - Main");
            Set(weapon, "playerCamera", eye.AddComponent<Camera>());
            CameraZoomController zoom = eye.AddComponent<CameraZoomController>();
            Set(zoom, "cameraSet", new[] { eye.GetComponent<Camera>() });
            Set(weapon, "cameraZoomController", zoom);
            AimingUpgradeSet sight = MissionSceneTest.MakeSight(player);
            Set(weapon, "aimSign", sight.gameObject);
            player.GetComponent<CameraRecoil>().AimingUpgradeSet = sight;
            GameObject body = Child(player, "Player_model");
            body.AddComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            Child(body, "hand");
            foreach (string gun in new[] { "ak-47", "m1911" }) MissionSceneTest.MakeGun(body, gun); // the saved slots' weapons' models
            Set(weapon, "playerBody", body);
            Set(weapon, "bakedInGears", new GearItem[0]);
            foreach (string f in new[] { "adrenalineRenderer", "knifeRenderer", "knifeCollider" }) Set(weapon, f, Child(player, f));
            Set(weapon, "playerSoundSet", voice);
            CameraController controller = player.AddComponent<CameraController>();
            controller.enabled = false;
            controller.playerWeapon = player;
            controller.playerWeaponComponent = weapon;
            map.SetActive(true);
            manager.Launch(); // the map's intro starts the player's walk (no code of the game calls it)

            var soldier = Soldier();
            EnemyWave wave = ScriptableObject.CreateInstance<EnemyWave>();
            wave.randomizeSpawn = true;
            wave.spawns = new List<Spawn>();
            for (int i = 0; i < 10; i++) // ten posts: a killed rival comes back at one that none has held of late
            {
                EnemyPath path = new GameObject("post" + i).AddComponent<EnemyPath>();
                WayPoint point = ScriptableObject.CreateInstance<WayPoint>();
                point.position = new Vector3(i * 5f, 0f, 10f);
                path.Points.Add(point);
                Spawn spawn = Spawn.InstantiateNew();
                spawn.prefab = soldier;
                spawn.spawnType = SpawnType.Enemy;
                spawn.path = path.gameObject;
                wave.spawns.Add(spawn);
            }
            GameObject level = Child(new GameObject("Levels"), "Level0");
            PlayerPath posts = level.AddComponent<PlayerPath>();
            posts.startingPath = true;
            var post = ScriptableObject.CreateInstance<PlayerPoint>();
            post.checkpointName = PvPSniperMissionDeathmatchBehaviour.ACTIVATE_PVP_SNIPER_DEATHMATCH;
            post.enemyWave = wave;
            post.startingPoint = true;
            posts.PlayerPoints.Add(post);
            // Go moves the player on to the "Skip" point, where he stays while the wave of his rivals lasts.
            var stay = ScriptableObject.CreateInstance<PlayerPoint>();
            stay.checkpointName = "Skip";
            stay.waitForPreviousWave = true;
            posts.PlayerPoints.Add(stay);
            PathContainer waves = level.AddComponent<PathContainer>();
            waves.Init();
            waves._waves.Add(wave);

            var bars = new GameObject("HealthBars");
            bars.SetActive(false);
            var barManager = bars.AddComponent<EnemyHealthBarManager>();
            barManager.healthBarPoolSize = 3;
            barManager.enemyHealthbars = true;
            GameObject barGO = Child(bars, "Bar");
            barGO.AddComponent<UIWidget>();
            barGO.AddComponent<Animator>();
            EnemyHealthBar bar = barGO.AddComponent<EnemyHealthBar>();
            bar.slider = Child(barGO, "Slider").AddComponent<UISlider>();
            bar.enemyNameLabel = Child(barGO, "Name").AddComponent<UILabel>();
            bar.flagTexture = Child(barGO, "Flag").AddComponent<FlagTexture>();
            bar.icon = Child(barGO, "Revenge").AddComponent<UISprite>();
            bar.icon.gameObject.SetActive(false);
            bar.gameCamera = EnemyHitHelpers.playerCamera;
            bar.uiCamera = Child(barGO, "UICamera").AddComponent<Camera>();
            bar.crosshair = sight;
            bars.SetActive(true);
            Make<PvPSyncedTimeCounter>();
            var hud = new GameObject("UI");
            hud.SetActive(false);
            hud.AddComponent<UIManager>().hud = Child(hud, "HUD");
            hud.SetActive(true);

            var match = new GameObject("PvPMatch");
            match.SetActive(false);
            match.AddComponent<PhotonView>().viewID = 2;
            var rules = match.AddComponent<PvPSniperMissionDeathmatchBehaviour>();
            var notifier = new GameObject("AimNotifier");
            notifier.SetActive(false);
            notifier.AddComponent<SniperAimNotifier>().notifier = Child(notifier, "Mark");
            Set(rules, "_sniperNotifierPrefab", notifier);
            Set(rules, "_killNotifierPrefab", Make<EnemyKilledNotifier>());
            match.SetActive(true);
        }

        /// The bundles' assets: a weapon's model (a mesh, for its icon) and the match's popups.
        Object Asset(string name)
        {
            if (name.EndsWith("_model"))
            {
                var model = new GameObject(name);
                new GameObject("mesh").AddComponent<SkinnedMeshRenderer>().transform.SetParent(model.transform, false);
                return model;
            }
            var bundle = new GameObject("popup-bundle");
            bundle.SetActive(false);
            if (name == "PvPDeathmatchFinishedPopup-Prefab")
            {
                var results = Adopt(Make<PvPDeathmatchFinishedPopup>());
                Set(results, "_entryPrefab", Adopt(Make<PvPScoreEntry>(), results).gameObject);
                Set(results, "_container", results.transform);
                results.transform.SetParent(bundle.transform, false);
                return results.gameObject;
            }
            if (name == "PvPPlayerIsDeadDeathmatchPopup-Prefab")
            {
                var dead = Adopt(Make<PvPPlayerIsDeadDeathmatchPopup>());
                var row = Adopt(Make<PvPScoreEntry>(), dead);
                Set(row, "_medals", null); // its rows show no medals
                Set(dead, "_entryPrefab", row.gameObject);
                Set(dead, "_container", dead.transform);
                dead.transform.SetParent(bundle.transform, false);
                return dead.gameObject;
            }
            if (name == "PvPRankProgressPopup-Prefab")
            {
                var progress = Adopt(Make<PvPRankProgressPopup>());
                Set(progress, "rankRewards", Enumerable.Range(0, 3).Select(i => Adopt(Make<PvPRankReward>(), progress)).ToList());
                progress.transform.SetParent(bundle.transform, false);
                return progress.gameObject;
            }
            return null;
        }

        /// From the PvP screen's start button to the round's start on the map: the lobby fills with bots, the map loads, every
        /// player is ready, the countdown ends, the player goes to his post and the rivals' wave there starts the clock.
        Enemy[] PlayMatch()
        {
            withMap = true;
            AssetBundles.AssetBundleManager.AssetSource = Asset;
            AllChallengeMissions worlds = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions;
            Get<List<ChallengeMission>>(worlds, "pvpSniperChallengeMission").Add(PvPMap("PvP_Docks", worlds.missionSets[0]));
            Social.TestSignIn("Sniper42");
            Click(Get<UIButtonDelegate>(Screen(), "startMatch"));
            PhotonMultiplayerManager pvp = PhotonMultiplayerManager.Instance;
            Assert.True(EngineLoop.TickUntil(() => pvp.currentGameState == PhotonMultiplayerManager.LobbyState.PLAYING, 1500), Trace());
            Assert.True(EngineLoop.TickUntil(() => PvPSyncedTimeCounter.Instance != null && PvPSyncedTimeCounter.Instance.IsActive, 300), Trace());
            EngineLoop.FrameDeltaTime = 0.1f;
            return Object.FindObjectsOfType<Enemy>();
        }

        /// The player's shot at a rival's head, through the game's own hit path.
        void Shoot(Enemy rival)
        {
            Vector3 head = rival.transform.position + Vector3.up * 1.8f;
            emitter.Emit(new GameObject("bullet").transform, new Ray(head - Vector3.forward * 10f, Vector3.forward), 50f, out Vector3 hit);
        }

        static PvPSniperMission.PlayerState Player { get { return PvPSniperMission.holder.CurrentPlayer; } }

        // Job 8: the player keeps shooting the rivals he sees standing; his kills put him first when the clock runs out, the
        // results show his medals for the place, and their button saves them with the rank's gold and the win.
        [Fact]
        public void Match_KillsWinTheRound_TheResultSavesMedalsGoldAndTheWin()
        {
            UserPreferences.PvPScore = 60; // Bronze IV: 25 medals for the first place, 525 gold a match
            UserPreferences.SoftCurrency = 0;
            Enemy[] rivals = PlayMatch();
            Assert.Equal(3, rivals.Length);
            Assert.Equal(new[] { 10f, 10f, 10f, 10f }, PvPSniperMission.holder.states.Select(p => p.HP));
            PvPDeathmatchFinishedPopup results = null;
            for (int frame = 0; frame < 2000 && results == null; frame++)
            {
                if (frame % 3 == 0 && Player.IsAlive)
                    foreach (Enemy rival in rivals.Where(r => PvPSniperMission.holder.GetPlayerState(r.customHealthBarName).IsAlive)) Shoot(rival);
                EngineLoop.Tick();
                results = Object.FindObjectOfType<PvPDeathmatchFinishedPopup>();
            }
            Assert.NotNull(results);
            Assert.Equal(0, PvPSyncedTimeCounter.Instance.GetTimeLeft());
            Assert.False(UIManager.Instance.IsHUDEnabled());
            Assert.True(ScoreManager.Instance.PvPKillCount >= 3, Trace());
            List<PvPSniperMission.PlayerState> ranking = PvPSniperMission.holder.states.OrderByDescending(p => (int)p.Score).ToList();
            Assert.Equal("Sniper42", ranking[0].userID);
            int medals = Get<int>(results, "localPlayerMedals");
            Assert.Equal(25 + 10 * (int)Player.Score / ranking.Sum(p => (int)p.Score), medals);
            Assert.Equal(1, UserPreferences.PvPSniperWonAmount);

            Click(Get<UIButtonDelegate>(results, "_btn"));
            EngineLoop.RunFor(3f);
            Assert.Equal(60 + medals, UserPreferences.PvPScore);
            Assert.Equal(525, UserPreferences.SoftCurrency);
            Assert.NotNull(Object.FindObjectOfType<PvPRankProgressPopup>());
            Assert.False(PhotonNetwork.connected);
            Assert.True(Errors.Count == 0, Trace());
        }

        // Job 34: a match's results popup posts the player's new total to the PvP board in the Firebase tree, and the league
        // board screen lists him there among the other players, best first.
        [Fact]
        public void MatchResult_ReachesTheLeagueBoard_ShownBestFirstAmongTheOthers()
        {
            Social.TestSignIn("Sniper42", "p-42");
            EngineLoop.Tick();
            Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("androidVersion").SetValueAsync(CurrentBundleVersion.bundleVersionCode);
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("gpg-p-42");
            Assert.True(Await(() => Gun.FirebaseManagment.FirebaseManager.Instance.IsSignedIn));
            var board = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("PvP/Leaderboards/Deathmatch");
            foreach (var rival in new[] { new FirebaseDbNodes.PvPLeaderboardScore("rival-1", 300, "Ann"), new FirebaseDbNodes.PvPLeaderboardScore("rival-2", 40, "Bob") })
                board.Child(rival.userId).UpdateChildrenAsync(rival.ToDictionary()); // the rivals' own saves
            UserPreferences.PvPScore = 60;
            AssetBundles.AssetBundleManager.AssetSource = Asset;
            PopupLoader.Instance.GetPopup<PvPRankProgressPopup>(popup => popup.SetData(25, 525, 0)); // as the deathmatch's DisplaySummary
            EngineLoop.RunFor(3f);
            Assert.Equal("{\"userId\":\"gpg-p-42\",\"score\":85,\"name\":\"Sniper42\",\"weapon1\":\"ak-47\",\"skin1\":\"\",\"weapon2\":\"m1911\",\"skin2\":\"\"}",
                board.Child("gpg-p-42").GetValueAsync().Result.GetRawJsonValue());

            var screen = Make<PvPLeaderboardsDisplayer>(); // the leagues screen opens
            Set(screen, "pvpLeaderboardEntryPrefab", Adopt(Make<PvPLeaderboardEntry>()).gameObject); // the row prefab
            GameObject circle = Get<GameObject>(screen, "rotatingCircle");
            Assert.True(Await(() => !circle.activeSelf)); // the board read after the screen's half-second delay
            PvPLeaderboardEntry[] rows = Get<GameObject>(screen, "scrollViewContainer").GetComponentsInChildren<PvPLeaderboardEntry>();
            Assert.Equal(new[] { "1 Ann 300", "2 Sniper42 85", "3 Bob 40" }, rows.Select(r => Get<UILabel>(r, "position").text + " " + Get<UILabel>(r, "nickName").text + " " + Get<UILabel>(r, "points").text));
            Assert.Equal(Color.cyan, Get<UILabel>(rows[1], "nickName").color);
            Assert.True(Errors.Count == 0, Trace());
        }

        // A bot's kill of the player counts: the player's death and the killer are recorded, the killer's health bar gets the
        // revenge mark, the popup names him, and
        // when its countdown ends the player is back with full health, immune for a moment.
        [Fact]
        public void RivalsKillThePlayer_HeIsBackAfterTheCountdown()
        {
            PlayMatch();
            Assert.True(EngineLoop.TickUntil(() => ScoreManager.Instance.PvPDeathCount == 1, 1500), Trace());
            Assert.False(Player.IsAlive);
            PvPSniperMission.PlayerState killer = PvPSniperMission.holder.GetPlayerState(Player.lastKilledBy);
            Assert.True(killer.isAI);
            EnemyHealthBar[] bars = EnemyHealthBarManager.EnemyHealthBarManagerInstance.healthBars.ToArray();
            Assert.Equal(new[] { killer.nickName }, bars.Where(b => b.icon.gameObject.activeSelf).Select(b => b.Enemy.customHealthBarName)); // the revenge mark
            EngineLoop.RunFor(1f);
            var popup = Object.FindObjectOfType<PvPPlayerIsDeadDeathmatchPopup>();
            Assert.NotNull(popup);
            Assert.Equal(killer.nickName, Get<string>(popup, "_killedBy"));

            EngineLoop.RunFor(9f);
            Assert.False(Player.IsAlive); // the popup counts down from ten
            Assert.True(EngineLoop.TickUntil(() => Player.IsAlive, 30), Trace());
            Assert.True(Player.Immortal);
            Assert.Equal(10f, Player.HP);
            Assert.Null(Object.FindObjectOfType<PvPPlayerIsDeadDeathmatchPopup>());
            EngineLoop.RunFor(2.5f);
            Assert.True(Player.Immortal);
            Assert.True(EngineLoop.TickUntil(() => !Player.Immortal, 20), Trace()); // three seconds after his return
            Assert.True(Errors.Count == 0, Trace());
        }

        // Job 8: the player's kill of a bot adds its 5 to his score once (through his own kill events) and nothing to the dead bot.
        [Fact]
        public void PlayerKillsABot_TheKillCountsOnceForHimAndNothingForTheBot()
        {
            Enemy[] rivals = PlayMatch();
            int shown = 0;
            EvtDelegate<string, int> count = (reason, value) => shown += value;
            EvtBase<EvtDelegate<string, int>>.Register("KillNotificationManager.AddScoreToShow", count);
            float playerBefore = Player.Score;
            PvPSniperMission.PlayerState bot = PvPSniperMission.holder.GetPlayerState(rivals[0].customHealthBarName);
            float botBefore = 0f;
            for (int frame = 0; frame < 300 && bot.IsAlive; frame++)
            {
                botBefore = bot.Score;
                if (Player.IsAlive) Shoot(rivals[0]);
                if (bot.IsAlive) EngineLoop.Tick();
            }
            EvtBase<EvtDelegate<string, int>>.Unregister("KillNotificationManager.AddScoreToShow", count);
            Assert.False(bot.IsAlive, Trace());
            Assert.Equal(botBefore, bot.Score);
            Assert.Equal(playerBefore + shown, Player.Score);
            Assert.True(Errors.Count == 0, Trace());
        }

        // The death popup's scoreboard refreshed with a player more than before (one joined the room) gets a row for him.
        [Fact]
        public void TheDeathScoreboardTakesAPlayerMoreOnItsNextRefresh()
        {
            var popup = ((GameObject)Asset("PvPPlayerIsDeadDeathmatchPopup-Prefab")).GetComponent<PvPPlayerIsDeadDeathmatchPopup>();
            PvPSniperMission.ResultEntry Row(string name) => new PvPSniperMission.ResultEntry { name = name, country = "PL", score = 1 };
            popup.SetData(true, new[] { Row("a"), Row("b") }, "a", string.Empty);
            popup.SetData(true, new[] { Row("a"), Row("b"), Row("c") }, "a", string.Empty);

            GameObject[] rows = Get<GameObject[]>(popup, "entries");
            Assert.Equal(new[] { "a", "b", "c" }, rows.Select(r => Get<UILabel>(r.GetComponent<PvPScoreEntry>(), "_nickname").text));
        }

        string Trace()
        {
            return string.Join("\n----\n", Errors.Select(e => string.Join("\n", e.Split('\n').Take(6)))) + string.Join("\n", Log.Skip(Log.Count - 40));
        }

        [Fact]
        public void StartMatch_FillsTheLobbyWithBotsAndLoadsTheMap()
        {
            AllChallengeMissions worlds = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions;
            var maps = Get<List<ChallengeMission>>(worlds, "pvpSniperChallengeMission");
            maps.Add(PvPMap("PvP_Docks", worlds.missionSets[0]));
            maps.Add(PvPMap("PvP_Roofs", worlds.missionSets[0]));
            int energy = DailyChallengeController.GetCurrentEnergy();

            Social.TestSignIn("Sniper42");
            var screen = Screen();
            Click(Get<UIButtonDelegate>(screen, "startMatch"));
            Assert.True(EngineLoop.TickUntil(() => scenes.Count == 2, 1500));

            PhotonMultiplayerManager pvp = PhotonMultiplayerManager.Instance;
            Assert.Equal(new[] { "PvPLobby", maps[pvp.NextMap].SceneName }, scenes);
            Assert.Equal(energy - 1, DailyChallengeController.GetCurrentEnergy());
            Assert.Equal(PhotonMultiplayerManager.LobbyState.LOADING, pvp.currentGameState);
            Assert.Equal(3, pvp.numOfAIPlayers);
            Assert.Equal(4, pvp.connectedPlayers.Count);
            Assert.False(pvp.connectedPlayers["Sniper42"].isAI);
            Assert.Equal(3, pvp.connectedPlayers.Values.Count(p => p.isAI && p.SecondaryWeaponKey == "m24"));
            Assert.Empty(Errors);
        }
    }
}

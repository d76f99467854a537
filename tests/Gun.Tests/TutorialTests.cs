using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galnovia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Gun.Tests
{
    /// Job 24, the tutorial's first state played through: the start (the Player's scenes) loads City_Mission1; the test
    /// builds that mission scene (player rig, PlayerManager, UI, enemies) and does the scene's part: the checkpoint event
    /// that shows the tutorial enemy and PlayerManager's wave events. The player's shots and the success popup's button
    /// are the game's own; the kills count for the mission's kill task.
    public class TutorialTests : MissionSceneTest
    {
        PlayerWeapon weapon;
        CameraController controller;
        CameraZoomController zoom;
        Animator tapHint, aimHint;

        public TutorialTests()
        {
            SceneManager.SceneBuilder = Build;
            // The ad bridge an earlier test made is gone with its objects: this start makes its own.
            typeof(Adunion4Unity).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            DropWaitingSteps();
        }

        /// A tutorial state or a mission's task that an earlier test left mid-way still listens (the event lists are static,
        /// and the game stops neither but by finishing it): their listeners go, as with a fresh start of the game.
        static void DropWaitingSteps()
        {
            // The kinds of event that the tutorial's states listen to.
            foreach (System.Type evt in new[] { typeof(Evt), typeof(Evt<bool>), typeof(Evt<string>), typeof(Evt<WeaponItem, Enemy, bool, bool>),
                typeof(Evt<TutorialUiEventListener.EventsToRegister>), typeof(Evt<string, VirtualGoodsPack>), typeof(Evt<MissionWarningPopup>),
                typeof(Evt<GearItem, GearItemUpgrade, int>), typeof(Evt<GearItem, string, GearItemUpgrade, int>) })
                foreach (System.Collections.IList list in ((System.Collections.IDictionary)evt.BaseType.GetField("listeners", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Values)
                    for (int i = list.Count - 1; i >= 0; i--)
                        if (Stale((System.Delegate)list[i])) list.RemoveAt(i);
            FieldInfo loaded = typeof(SceneManager).GetField("sceneLoaded", BindingFlags.Static | BindingFlags.NonPublic);
            System.Delegate handlers = (System.Delegate)loaded.GetValue(null);
            if (handlers != null) loaded.SetValue(null, System.Delegate.Combine(handlers.GetInvocationList().Where(d => !Stale(d)).ToArray()));
        }

        static bool Stale(System.Delegate listener)
        {
            System.Type owner = listener.Method.DeclaringType;
            while (owner.DeclaringType != null) owner = owner.DeclaringType;
            return typeof(TutorialState).IsAssignableFrom(owner) || typeof(TutorialStateStep).IsAssignableFrom(owner) || listener.Target is Task;
        }

        public override void Dispose()
        {
            SceneManager.SceneBuilder = null;
            AssetBundles.AssetBundleManager.AssetSource = null;
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            EngineLoop.Tick();
            DropWaitingSteps();
            base.Dispose();
        }

        void Build(string scene)
        {
            if (scene != "City_Mission1") Scenes.Build(scene);
            if (scene == "MiniSplashScene")
            {
                // The first mission's asset: its main task is four kills.
                var task = ScriptableObject.CreateInstance<TaskKill>();
                task.increaseAmount = 4;
                task.finishImmediately = task.challengeTask = true;
                Get<ChallengeMission>(Object.FindObjectOfType<TutorialManager>(), "_firstMission").missionScene.mainTask = task;
            }
            if (scene == "City_Mission1") BuildFirstMission();
        }

        void BuildFirstMission()
        {
            var bundle = new GameObject("popup-bundle");
            bundle.SetActive(false);
            AssetBundles.AssetBundleManager.AssetSource = name => name == "MissionSuccessPopup-Prefab" ? MissionEndTests.SuccessPrefab(bundle) : null;
            new GameObject("ScoreManager").AddComponent<ScoreManager>();
            MakeBulletsPool();

            var player = new GameObject("Player");
            player.tag = "Player";
            player.SetActive(false);
            PlayerHealth health = player.AddComponent<PlayerHealth>();
            health.playerSoundSet = ScriptableObject.CreateInstance<PlayerSoundSet>();
            Scenes.Set(health.playerSoundSet, "death", new[] { ScriptableObject.CreateInstance<SoundAsset>() });
            Scenes.Set(health.playerSoundSet, "headshotTauntChance", 0f);
            Scenes.Set(health.playerSoundSet, "killTauntChance", 0f);
            player.AddComponent<CameraAnimations>().finalKillCamEnabled = false;
            player.AddComponent<CameraRecoil>();
            player.AddComponent<Fx_MuzzleFlash>();
            player.AddComponent<ProjectileHitResolver>();
            Emitter = player.AddComponent<BulletEmitter>();
            Camera camera = Child<Camera>(player, "Camera");
            zoom = camera.gameObject.AddComponent<CameraZoomController>();
            Scenes.Set(zoom, "cameraSet", new[] { camera });
            controller = player.AddComponent<CameraController>();
            controller.enabled = false;
            player.SetActive(true);
            var managers = new GameObject("PlayerManager");
            managers.SetActive(false);
            AmbientSoundManager sounds = managers.AddComponent<AmbientSoundManager>();
            sounds.missionComplete = new List<AudioClip> { new AudioClip() };
            MissionEndTests.Fill(sounds);
            sounds.enabled = false;
            PlayerManager manager = managers.AddComponent<PlayerManager>();
            manager.enabled = false; // its paths and waves are the test's part
            manager.cameraController = controller;
            Scenes.Set(manager, "ambientSoundManager", sounds);
            Scenes.Set(manager, "currentPlayerPoint", ScriptableObject.CreateInstance<PlayerPoint>());
            managers.SetActive(true);
            // The weapon wakes with the manager there, as in a loaded scene.
            player.SetActive(false);
            GameObject body = Child<AnimationStateController>(player, "Player_model").gameObject;
            body.GetComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            Child<Transform>(body, "hand");
            foreach (string gun in new[] { "ak-47", "m1911" }) MakeGun(body, gun); // the models of the weapons he starts with
            weapon = player.AddComponent<PlayerWeapon>();
            Scenes.Set(weapon, "playerSoundSet", health.playerSoundSet);
            Scenes.Set(weapon, "cameraZoomController", zoom);
            Scenes.Set(weapon, "playerCamera", camera);
            Scenes.Set(weapon, "playerBody", body);
            Scenes.Set(weapon, "bakedInGears", new GearItem[0]);
            foreach (string f in new[] { "adrenalineRenderer", "knifeRenderer", "knifeCollider" }) Scenes.Set(weapon, f, Child<Transform>(player, f).gameObject);
            AimingUpgradeSet sight = MakeSight(player);
            Scenes.Set(weapon, "aimSign", sight.gameObject);
            player.GetComponent<CameraRecoil>().AimingUpgradeSet = sight;
            manager.playerWeapon = weapon;
            player.SetActive(true);

            var uiRoot = new GameObject("UI");
            uiRoot.SetActive(false);
            UIManager ui = uiRoot.AddComponent<UIManager>();
            ui.hud = Child<UIPanel>(uiRoot, "HUD").gameObject;
            ui.revivePanel = Child<UIPanel>(uiRoot, "RevivePanel").gameObject;
            ui.killedReason = Child<UILabel>(ui.revivePanel, "Killed").gameObject;
            ui.missionFailedReason = Child<UILabel>(ui.revivePanel, "TaskFailed").gameObject;
            ui.revivePanel.SetActive(false);
            tapHint = Hint(uiRoot, TutorialUiEventListener.EventsToRegister.firstMissionTapToShoot);
            aimHint = Hint(uiRoot, TutorialUiEventListener.EventsToRegister.firstMissionAimingTutorialSwipe);
            uiRoot.SetActive(true);
        }

        static Animator Hint(GameObject ui, TutorialUiEventListener.EventsToRegister hints)
        {
            TutorialUiEventListener listener = Child<TutorialUiEventListener>(ui, hints.ToString());
            listener.eventsToRegister = hints;
            return listener.gameObject.AddComponent<Animator>();
        }

        /// The engine's launch, up to the tutorial's first mission.
        void StartToFirstMission()
        {
            Launch();
            AwaitSplashSignIn();
            Assert.True(EngineLoop.TickUntil(() => SceneManager.GetActiveScene().name == "City_Mission1", 1500));
            EngineLoop.RunFor(1f);
        }

        Enemy Enemy(string name, float x)
        {
            Enemy enemy = MakeEnemy(name, x, 50f);
            enemy.type = EnemyType.Chekist;
            enemy.GetComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            return enemy;
        }

        /// The tutorial enemy, shown by the checkpoint event; its head is the object the tap-to-shoot step looks for.
        Transform ShowTutorialEnemy()
        {
            Transform head = Enemy("tutorial", 0f).transform.Find("EnemyHead");
            head.name = "TutorialEnemyHead";
            Evt.Dispatch("TutorialEnemyOnScene"); // the checkpoint the player walks to
            return head;
        }

        /// The errors the game logged, less those of the enemies' animation sets that the test doesn't build.
        string[] GameErrors() { return Errors.Select(e => e.Split('\n')[0]).Where(e => !e.Contains("stateSet is null")).ToArray(); }

        [Fact]
        public void FirstState_PlayedThrough_SavesItsCompletion_AndLoadsTheNextMission()
        {
            StartToFirstMission();
            Assert.False(weapon.ShootingEnabled); // until the tutorial enemy shows

            Transform head = ShowTutorialEnemy();
            Assert.True(weapon.ShootingEnabled);
            Assert.True(zoom.ZoomEnabled);
            Assert.Same(head, Get<Transform>(controller, "lockOnTarget"));
            Assert.True(tapHint.IsTriggerSet("ShowTapToShoot"));

            Shoot(0f, 1.8f);
            Assert.False(zoom.ZoomEnabled);
            Assert.Null(Get<Transform>(controller, "lockOnTarget"));
            Assert.True(tapHint.IsTriggerSet("HideTapToShoot"));

            // Two waves as PlayerManager starts and ends them: one of the first's two enemies is shot, both of the second's.
            for (int wave = 1; wave <= 2; wave++)
            {
                Evt.Dispatch("SpawningNormalWave");
                Enemy(wave + "a", 10f * wave); Enemy(wave + "b", 10f * wave + 5f);
                EngineLoop.RunFor(0.3f);
                Assert.True(aimHint.GetBool("ShowAimingTutorialSwipe")); // the hint to aim, shown until the wave ends
                Shoot(10f * wave, 1.8f);
                if (wave == 2) Shoot(10f * wave + 5f, 1.8f);
                Evt.Dispatch("EndWaveEvent");
                Assert.False(aimHint.GetBool("ShowAimingTutorialSwipe"));
            }
            // The fourth kill ends the mission: after the victory delay the success popup; its first click skips the count
            // and grants the rewards, which completes the state; the second goes on.
            EngineLoop.RunFor(3f);
            UIButtonDelegate next = Get<UIButtonDelegate>(Object.FindObjectOfType<MissionSuccessPopup>(), "nextButton");
            Assert.False(PersistentData.GetBool("TutorialState.Complete.FirstMission", false));
            next.SendMessage("OnClick");
            Assert.True(PersistentData.GetBool("TutorialState.Complete.FirstMission", false));
            Assert.Equal(new[] { "firebase: Failed to sign in anonymously", "defaultTag: ----------- logged in to Firebase False ", "defaultTag: GPG Player Stats error nr: SignInRequired" }, GameErrors());

            next.SendMessage("OnClick");
            Assert.True(EngineLoop.TickUntil(() => SceneManager.GetActiveScene().name == "City_Mission2", 300));
            Assert.Equal("City_Mission2", ChallengeBalance.instance.currentMission.name);
            Assert.IsType<TutorialBeforeUpgradeMissionState>(Get<object>(TutorialManager.instance, "_currState"));
            Assert.False(TutorialManager.TutorialPassed());
        }

        [Fact]
        public void TapToShoot_WaitsForTheKill()
        {
            StartToFirstMission();
            Evt.Dispatch("SpawningNormalWave"); // no enemy shown yet: the first step goes on waiting
            Assert.False(weapon.ShootingEnabled);
            ShowTutorialEnemy();

            Assert.Null(Shoot(0f, 3f)); // a miss, over the head
            Evt.Dispatch("SpawningNormalWave");
            Evt.Dispatch("EndWaveEvent");
            Assert.True(zoom.ZoomEnabled);
            Assert.NotNull(Get<Transform>(controller, "lockOnTarget"));

            Shoot(0f, 1.8f);
            Assert.False(zoom.ZoomEnabled);
            Assert.False(PersistentData.GetBool("TutorialState.Complete.FirstMission", false));
            Assert.Equal(new[] { "firebase: Failed to sign in anonymously", "defaultTag: ----------- logged in to Firebase False " }, GameErrors());
        }
    }
}

using System.Collections.Generic;
using System.Reflection;
using Gun.Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

namespace Gun.Tests
{
    /// Jobs 4 (start and rewards), 5 (survival), 6 (weapon trial): the persistent managers as the shared scene holds
    /// them, with the Player's gear catalogue and world (Scenes.cs).
    public class MissionModesTests : GameTest
    {
        const BindingFlags All = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        protected ChallengeMissionSet World;
        protected GearItemCollection Gears;

        public MissionModesTests()
        {
            ShopTests.ResetStatic(typeof(DailyChallengeController), "_cachedCurrentEnergy", -1);
            ShopTests.ResetStatic(typeof(SceneLoader), "isSceneAlreadyLoading", false);
            ShopTests.ResetStatic(typeof(MissionView), "missionLoading", false);
            ShopTests.ResetStatic(typeof(WeaponTrialMissionTimer), "_cachedServerTimestamp", -1L);
            ShopTests.ResetStatic(typeof(UserPreferences), "_cachedWeaponTrialTimeToNextMission", -1);
            DailyChallengeController.CanSavePrefs = true;
            Gears = (GearItemCollection)typeof(Scenes).GetMethod("Gears", All).Invoke(null, null);
            World = (ChallengeMissionSet)typeof(Scenes).GetMethod("World", All).Invoke(null, null);
            GameObject equipment = new GameObject("EquipmentManager");
            equipment.SetActive(false);
            Scenes.Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", Gears);
            equipment.SetActive(true);
            new GameObject("ChallengeBalance").AddComponent<ChallengeBalance>();
            new GameObject("GameAnalytics").AddComponent<GameAnalytics>().gameObject.AddComponent<GoogleAnalyticsV4>();
            new GameObject("ScoreManager").AddComponent<ScoreManager>();
            PersistentDataAccessors.EquipItemToSlot("weapon", "ak-47");
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
        }

        public override void Dispose()
        {
            SceneManager.SceneBuilder = null;
            // The managers take their handlers off the static events when destroyed, as at the scene's end.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) if (go.transform.parent == null) Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }

        /// The map screen's part: the scene loader, the popup loader with the energy popup loaded, the map.
        protected NotEnoughEnergyPopup BuildMap()
        {
            GameObject loader = new GameObject("SceneLoader");
            loader.AddComponent<UIPanel>();
            SceneLoader sceneLoader = loader.AddComponent<SceneLoader>();
            sceneLoader.cameraMain = Child<Camera>(loader, "CameraMain");
            sceneLoader.cameraClear = Child<Camera>(loader, "CameraClear");
            Advisor advisor = sceneLoader.advisor = Child<Advisor>(loader, "Advisor");
            advisor.hintsList = new[] { "hint1" };
            advisor.tutorialHintsList = new[] { "tutorialHint1" };
            advisor.textField = Child<UILabel>(advisor.gameObject, "Hint");
            advisor.background = Child<UITexture>(advisor.gameObject, "Background");
            advisor.customText = Child<UILabelExt>(advisor.gameObject, "CustomText");
            GameObject popupLoader = new GameObject("PopupLoader");
            popupLoader.SetActive(false);
            PopupLoader popups = popupLoader.AddComponent<PopupLoader>();
            popups.Camera2D = Child<Camera>(popupLoader, "Camera2D");
            popups.Camera3D = Child<Camera>(popupLoader, "Camera3D");
            popupLoader.SetActive(true);
            GameObject go = new GameObject("NotEnoughEnergyPopup");
            go.SetActive(false);
            go.AddComponent<UIPanel>();
            NotEnoughEnergyPopup energy = go.AddComponent<NotEnoughEnergyPopup>();
            energy.backButton = Child<UIButtonDelegate>(go, "Back");
            energy.requiredEagles = Child<UILabel>(go, "Eagles");
            energy.timerAndDescription = Child<UILabel>(go, "Timer");
            energy.buyEnergyTitle = Child<UILabel>(go, "BuyTitle").gameObject;
            energy.notEnoughTitle = Child<UILabel>(go, "NotEnoughTitle").gameObject;
            energy.refillForEaglesButton = Child<UIButtonDelegate>(go, "Refill").gameObject;
            energy.watchAdButton = Child<UIButtonDelegate>(go, "WatchAd").gameObject;
            go.SetActive(true);
            popups.CurrentPopups.Add(typeof(NotEnoughEnergyPopup).ToString(), energy);
            // The map screen's view, as its Awake leaves the static (its many scene references are not built here).
            GameObject map = new GameObject("MapView");
            map.SetActive(false);
            MapView.Instance = map.AddComponent<MapView>();
            EngineLoop.Tick();
            return energy;
        }

        /// A story mission's scene: the player with the models of the catalogue's rifle and pistol under his body.
        static void StoryScene(string name)
        {
            if (!name.StartsWith("City_Mission")) return;
            MissionSceneTest.MakeBulletsPool();
            var scene = new GameObject(name);
            scene.SetActive(false);
            MissionSceneTest.MakePlayer(scene, "ak-47", "m1911");
            scene.SetActive(true);
        }

        [Fact]
        public void PlayMission_WithoutEnoughEnergyShowsThePopup_WithEnoughSpendsItAndLoadsTheScene_WherePlayerShootsTheSavedWeapon()
        {
            SceneManager.SceneBuilder = StoryScene;
            BundleDownloadManager bundles = new GameObject("BundleDownloadManager").AddComponent<BundleDownloadManager>();
            bundles.StartCoroutine(bundles.Initialize()); // as the first scene does
            NotEnoughEnergyPopup popup = BuildMap();
            ChallengeMission mission = World.missions[1];
            mission.energyRequired = 3;
            DailyChallengeController.UseEnergy(DailyChallengeController.GetCurrentEnergy() - 2);
            string before = SceneLoader.LastLoadedScene;

            Assert.False(MissionView.PlayMission(mission, World));
            EngineLoop.RunFor(1.2f);
            Assert.True(popup.gameObject.activeSelf);
            Assert.True(UserPreferences.NoEnergyAtLeastOnce);
            Assert.Equal(2, DailyChallengeController.GetCurrentEnergy());
            Assert.Equal(before, SceneLoader.LastLoadedScene);

            mission.energyRequired = 2;
            Assert.True(MissionView.PlayMission(mission, World));
            Assert.Equal(0, DailyChallengeController.GetCurrentEnergy());
            EngineLoop.RunFor(1.2f);
            Assert.Equal("City_Mission2", SceneLoader.LastLoadedScene);
            Assert.Same(mission, ChallengeBalance.instance.currentMission);
            Assert.Same(mission, MissionView.LastMissionPlayed);

            // The loaded scene's player is given the saved slots' weapons, the weapon slot's first, and shoots with it.
            PlayerWeapon weapon = null;
            Assert.True(EngineLoop.TickUntil(() => (weapon = Object.FindObjectOfType<PlayerWeapon>()) != null && weapon.Initialized, 300));
            PlayerManager.instance.Launch(); // the scene's intro
            int clip = weapon.CurrentWeaponBulletsLeft;
            Assert.True(weapon.ShootStart());
            EngineLoop.Tick(3);
            Assert.Equal(new[] { "ak-47", "m1911" }, weapon.EquippedWeaponsInOrder.ConvertAll(w => w.itemKey));
            Assert.Equal("ak-47", weapon.CurrentWeapon.itemKey);
            Assert.True(weapon.CurrentWeaponBulletsLeft < clip);
            Assert.Empty(Errors);
        }

        // A scene that holds the scene loader again makes a second one, which destroys itself: the loader kept from the
        // start stays SceneLoader.Instance and still loads the mission a Play asks for.
        [Fact]
        public void ASecondSceneLoaderGoesAway_TheKeptOneStillLoadsTheMission()
        {
            SceneManager.SceneBuilder = StoryScene;
            BuildMap();
            SceneLoader kept = SceneLoader.Instance;
            new GameObject("SceneLoader").AddComponent<SceneLoader>();
            EngineLoop.Tick();

            Assert.Same(kept, SceneLoader.Instance);
            Assert.True(MissionView.PlayMission(World.missions[1], World));
            EngineLoop.RunFor(1.2f);
            Assert.Equal("City_Mission2", SceneLoader.LastLoadedScene);
        }

        /// The mission scene's part for the end of a mission: the player with his health, the loaded mission with a
        /// kill task, and the kills the score counted (the first a headshot).
        protected ChallengeMission LoadMission(ChallengeMission mission, int kills)
        {
            World.rewardForKillsInMissions = 5;
            World.rewardForStar = 10;
            World.survivalRewardForKills = 7;
            mission.mainReward = 100;
            TaskKill task = ScriptableObject.CreateInstance<TaskKill>();
            task.increaseAmount = kills;
            task.challengeTask = true;
            task.finishImmediately = mission.IsSurvivalOrWeaponTrial;
            mission.missionScene.mainTask = task;
            ChallengeBalance.instance.LoadChallenge(mission, World);
            GameObject player = new GameObject("Player");
            player.tag = "Player";
            player.AddComponent<PlayerHealth>();
            new GameObject("PlayerManager").AddComponent<PlayerManager>().enabled = false;
            EngineLoop.Tick();
            for (int i = 0; i < kills; i++)
            {
                Enemy enemy = new GameObject("enemy" + i).AddComponent<Enemy>();
                if (i == 0) ScoreManager.Instance.EnemyHeadshotKill(enemy);
                else ScoreManager.Instance.EnemyNormalKill(enemy);
            }
            return mission;
        }

        [Fact]
        public void MissionFinished_PaysTheStoryRewardOnce_ThenATenth()
        {
            ChallengeMission mission = LoadMission(World.missions[2], 3);
            ScoreManager.Instance.PlayerDie();
            ChallengeBalance.instance.MissionFinished();
            // 100 main, 3 kills x 5, 10 for the health star (one headshot in three earns no headshot star).
            Assert.Equal(125f, UserPreferences.SoftCurrency);
            Assert.Equal(ChallengeMission.Type.primary, mission.missionType);
            Assert.False(mission.HasStarHeadshots);

            // Won again (the success popup marked it finished): a tenth of the main reward, the kills, no star twice.
            mission.Finished = true;
            ChallengeBalance.instance.LoadChallenge(mission, World);
            ChallengeBalance.instance.MissionFinished();
            Assert.Equal(150f, UserPreferences.SoftCurrency);
            // Nobody is signed in to the play services: their stats answer with an error.
            Assert.DoesNotContain(Errors, e => !e.Contains("SignInRequired"));
        }

        [Fact]
        public void Survival_CountsKillsInItsTaskLabel_StopwatchHitsDropCoins_AndDeathPaysTheKills()
        {
            // A survival's difficulty is capped by the world's boss, which every world of the game has.
            ChallengeMission boss = (ChallengeMission)typeof(Scenes).GetMethod("Mission", All).Invoke(null, new object[] { "City_Boss" });
            boss.missionType = ChallengeMission.Type.boss;
            boss.missionSet = World;
            World.boss.Add(boss);
            ChallengeMission survival = LoadMission(World.survival[0], 5);
            GameObject hud = new GameObject("HUD");
            SurvivalTaskProgress progress = Child<SurvivalTaskProgress>(hud, "Progress");
            progress.taskProgress = Child<UILabel>(progress.gameObject, "Label").gameObject.AddComponent<UIText>();
            SurvivalCoinEmitter coins = Child<SurvivalCoinEmitter>(hud, "Coins");
            coins.coinEmitterPrefab = new GameObject("CoinBurst");
            EngineLoop.Tick();

            Enemy stopwatch = new GameObject("stopwatch").AddComponent<Enemy>();
            stopwatch.type = Enemy.Type.stopwatch;
            Enemy soldier = new GameObject("soldier").AddComponent<Enemy>();
            foreach (Enemy e in new[] { stopwatch, soldier, stopwatch, soldier })
            {
                Evt<WeaponItem, Enemy, bool, bool>.Dispatch("EnemyGotHit", null, e, false, false);
                Evt<WeaponItem, Enemy, bool, bool>.Dispatch("TaskKillEvent", null, e, false, false);
            }
            EngineLoop.Tick();

            Assert.Equal(2, System.Linq.Enumerable.Count(Object.FindObjectsOfType<GameObject>(), go => go.name == "CoinBurst(Clone)"));
            // Only the soldiers count for the task: two at 7 each, and the one headshot the score counted.
            Assert.Equal((2 * 7 + DailyChallengeController.headshotBonus).ToString(), progress.taskProgress.text);
            Assert.False(ChallengeBalance.instance.mainTask.IsDone());

            // The player dies: the survival ends with the score's kills paid (5 kills, 1 headshot), no kill reward.
            ScoreManager.Instance.PlayerDie();
            ChallengeBalance.instance.MissionFinished();
            Assert.Equal(5 * 7f + DailyChallengeController.headshotBonus, UserPreferences.SoftCurrency);
            Assert.Equal(1, UserPreferences.LifeTimeSurvivals);
            Assert.False(survival.HasStarComplete);
            Assert.DoesNotContain(Errors, e => !e.Contains("SignInRequired"));
        }

        [Fact]
        public void WeaponTrial_CostsNoEnergy_AndItsCooldownRefusesTheNextUntilItEnds()
        {
            BuildMap();
            ChallengeMission trial = World.survival[0];
            trial.missionType = ChallengeMission.Type.weaponTrial;
            trial.energyRequired = 2;
            DailyChallengeController.UseEnergy(DailyChallengeController.GetCurrentEnergy());
            WeaponTrialMissionTimer.ResetTimerFirstTime();
            Assert.Equal(0, WeaponTrialMissionTimer.TimeUntilNextMission);

            Assert.True(MissionView.PlayMission(trial, World));
            EngineLoop.RunFor(1.2f);
            Assert.Equal("City_Survival1", SceneLoader.LastLoadedScene);
            Assert.Equal(0, DailyChallengeController.GetCurrentEnergy());
            Assert.InRange(WeaponTrialMissionTimer.TimeUntilNextMission, 12 * 3600 - 1, 12 * 3600); // the wall clock may pass a second

            Assert.False(MissionView.PlayMission(trial, World));
            // The cooldown has run out: the saved end lies a second back on the game's clock.
            Galnovia.PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime - 1);
            Assert.True(MissionView.PlayMission(trial, World));
            Assert.InRange(WeaponTrialMissionTimer.TimeUntilNextMission, 12 * 3600 - 1, 12 * 3600); // the wall clock may pass a second
            Assert.Empty(Errors);
        }
    }
}

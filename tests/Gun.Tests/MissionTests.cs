/*
 * Sets up a mission the way the loaded mission scene would have it, then checks shots, kill tasks,
 * reloads, duels, fog and enemy actions against it. BuildMissionScene must run first: it creates
 * the mission assets, the singletons, the saved rifle and an inactive player, loads the challenge
 * and only then activates the scene and ticks once. MakeEnemy and Shoot then place targets 10
 * units ahead and fire rays from the plane z = 0 through the player's BulletEmitter.
 * BuildPlayerRig adds the touch controls and launches the level for tests that fire through
 * PlayerWeapon itself. The reflection helpers write private fields before objects wake.
 */
using System.Reflection;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Gun.Tests
{
    /// Missions started at the loaded mission scene: the test builds what the mission scene and SharedScene hold
    /// (challenge balance, score, the gear catalogue with the saved weapon, the player, enemies with body-part colliders) and loads the
    /// mission's data through ChallengeBalance.LoadChallenge, as MissionView.PlayMission does before the load.
    public abstract class MissionSceneTest : GameTest
    {
        /// <summary>
        /// Writes a field by name, public or not, on the object's runtime type; a misspelled name
        /// makes GetField return null, so the test fails at once with a NullReferenceException.
        /// </summary>
        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        /// <summary>
        /// The created assets are kept in fields so tests can assert on the kill task and shoot
        /// through the emitter after BuildMissionScene returns.
        /// </summary>
        protected ChallengeMissionSet Set;
        protected ChallengeMission Mission;
        protected TaskKill KillTask;
        protected BulletEmitter Emitter;
        protected WeaponItem Rifle;

        /// <summary>
        /// Defaults to a primary mission whose main task is a kill task that needs two kills; the
        /// order below matters: everything that reads the mission or the gear must exist before the
        /// scene is activated.
        /// </summary>
        protected void BuildMissionScene(ChallengeMission.Type type = ChallengeMission.Type.primary, int kills = 2)
        {
            Set = ScriptableObject.CreateInstance<ChallengeMissionSet>();
            // The set's rewards are distinct numbers (10, 5, 7) so that a payout taken from the
            // wrong field would show in an assertion.
            Set.uniqueKey = "harbor";
            Set.rewardForStar = 10;
            Set.rewardForKillsInMissions = 5;
            Set.survivalRewardForKills = 7;
            Mission = ScriptableObject.CreateInstance<ChallengeMission>();
            Mission.missionType = type;
            Mission.missionSet = Set;
            Mission.mainReward = 100;
            Mission.energyRequired = 2;
            // Both balances are private fields, so they are set by reflection; the test enemies
            // use customBalance and their own hp instead.
            SetField(Mission, "enemiesBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            SetField(Mission, "throwersBalance", ScriptableObject.CreateInstance<BalanceEnemy>());
            Mission.missionScene = ScriptableObject.CreateInstance<MissionScene>();
            Mission.missionScene.sceneName = "Harbor";
            Mission.missionScene.checkpointName = "A";
            KillTask = ScriptableObject.CreateInstance<TaskKill>();
            KillTask.increaseAmount = kills;
            KillTask.challengeTask = true;
            // finishImmediately and challengeTask let the kill task end the challenge as soon as
            // its count is reached, which the kill test checks through the ChallengeFinished
            // event.
            KillTask.finishImmediately = true;
            Mission.missionScene.mainTask = KillTask;
            // The mission is added to its set so the set and the mission point at each other
            // before LoadChallenge gets both.
            Set.missions.Add(Mission);

            // ChallengeBalance is reached afterwards through its static instance, so this object
            // must exist before LoadChallenge is called.
            new GameObject("ChallengeBalance").AddComponent<ChallengeBalance>();
            new GameObject("ScoreManager").AddComponent<ScoreManager>();
            MakeBulletsPool();
            // The gear catalogue's one weapon, saved in the weapon slot.
            Rifle = ScriptableObject.CreateInstance<WeaponItem>();
            // Name, item key and gear name share "rifle": the equipped slot and the gun model
            // under the player's body are both looked up by that key.
            Rifle.name = Rifle.itemKey = Rifle.gearName = "rifle";
            // Each upgrade list is private; the empty ones leave clip, fire rate, cooldown and
            // zoom at their base values, while accuracy has one level.
            SetField(Rifle, "upgradesClipCapacity", new GearItemUpgrade[0]);
            SetField(Rifle, "upgradesFireRate", new GearItemUpgrade[0]);
            // The single accuracy level adds 60 power, which is above the recommended 50 set on
            // the next line.
            SetField(Rifle, "upgradesAccuracy", new[] { new GearItemUpgrade { theValue = 100f, powerIncrease = 60 } });
            Mission.RecommendedWeaponPower = 50; // a stronger weapon deals twice the recommended power
            SetField(Rifle, "upgradesCooldown", new GearItemUpgrade[0]);
            SetField(Rifle, "upgradesZoom", new GearItemUpgrade[0]);
            var none = new AnimationCurve();
            // accuracyMin and accuracyMax are both 100, and every curve is an empty
            // AnimationCurve, so the shots fly straight along the emitter's ray with no recoil or
            // shake offset.
            Rifle.recoilParameters = new RecoilParameters { accuracyMin = 100f, accuracyMax = 100f, recoilCurveX = none, recoilCurveY = none,
                positionOffsetCurve = none, zoomShakeCurveX = none, zoomShakeCurveY = none };
            Rifle.zoomFovMin = 20f;
            WeaponSkin skin = ScriptableObject.CreateInstance<WeaponSkin>();
            skin.inGameMaterialName = "rifle_black";
            Rifle.availableSkins = new[] { skin };
            var gears = ScriptableObject.CreateInstance<GearItemCollection>();
            gears.items.Add(Rifle);
            var equipment = new GameObject("EquipmentManager");
            // Components added to an inactive GameObject do not run Awake or OnEnable until it is
            // activated, so the catalogue is in place before EquipmentManager wakes and reads it.
            equipment.SetActive(false);
            SetField(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", gears);
            equipment.SetActive(true);
            // Saves the rifle in the weapon slot; the player built below then loads the equipped
            // gear from this saved state.
            PersistentDataAccessors.EquipItemToSlot("weapon", "rifle");

            var scene = new GameObject("Scene");
            // The scene stays inactive while the player is built and the challenge is loaded, so
            // none of its components start before the mission data is there.
            scene.SetActive(false);
            // The player gets one gun model, named "rifle" to match the saved item key.
            Emitter = MakePlayer(scene, "rifle").GetComponent<BulletEmitter>();
            ChallengeBalance.instance.LoadChallenge(Mission, Set);
            scene.SetActive(true);
            // One frame lets the newly activated components run their Start methods before a test
            // shoots.
            EngineLoop.Tick();
        }

        /// An enemy's balance asset: the hp given, 1 for every other property.
        internal static BalanceEnemy EnemyBalance(float hp)
        {
            // CreateInit fills the asset first; the loop then replaces every public field named
            // "prop_…" with a one-entry list.
            BalanceEnemy balance = ScriptableObject.CreateInstance<BalanceEnemy>();
            balance.CreateInit();
            // Example: EnemyBalance(100f) gives prop_hp a single value of 100 and any other prop_
            // field a single value of 1.
            foreach (FieldInfo f in typeof(BalanceEnemy).GetFields())
                if (f.Name.StartsWith("prop_")) f.SetValue(balance, new System.Collections.Generic.List<BalanceProperty> { new BalanceProperty { _value = f.Name == "prop_hp" ? hp : 1f } });
            return balance;
        }

        /// The shared scene's bullet pool, both of its prefabs a bullet with its trail.
        internal static void MakeBulletsPool()
        {
            // Built inactive so both prefab fields are set before the pool's Awake runs.
            GameObject pool = new GameObject("BulletsPool");
            pool.SetActive(false);
            BulletsPool bullets = pool.AddComponent<BulletsPool>();
            // One GameObject serves as both prefabs, so the trail added on the next line is on
            // player and enemy bullets alike.
            bullets._PlayerBulletPrefab = bullets._EnemyBulletPrefab = new GameObject("bullet");
            bullets._PlayerBulletPrefab.AddComponent<TrailRenderer>();
            pool.SetActive(true);
        }

        /// The player's crosshair: the sight with its curves and its four arms.
        internal static AimingUpgradeSet MakeSight(GameObject player)
        {
            // Both size curves are one shared empty curve; the four arms each get a UISprite for
            // the sight to resize.
            AimingUpgradeSet sight = Child(player, "aimSign").AddComponent<AimingUpgradeSet>();
            sight.sightSizeCurve = sight.movementSightSizeCurve = new AnimationCurve();
            sight.left = Child(sight.gameObject, "left"); sight.right = Child(sight.gameObject, "right");
            sight.top = Child(sight.gameObject, "top"); sight.down = Child(sight.gameObject, "down");
            foreach (GameObject arm in new[] { sight.left, sight.right, sight.top, sight.down }) arm.AddComponent<UISprite>();
            return sight;
        }

        /// <summary>
        /// Creates a child with its local transform kept (false), so it sits at the parent's origin
        /// unless moved.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// The mission scene's player manager, standing at a point of the path as its Start leaves him, and its player: his
        /// health, the weapon with the guns under his body (named after their item keys), the zoom camera, the sight, the
        /// emitter and the camera controller.
        internal static PlayerWeapon MakePlayer(GameObject scene, params string[] guns)
        {
            // The manager is disabled so its Update does not run; currentPlayerPoint is filled so
            // code that asks for the player's point does not meet null.
            PlayerManager manager = Child(scene, "PlayerManager").AddComponent<PlayerManager>();
            manager.enabled = false; // its paths and waves are the test's part
            // Two keys of value 1 make the sensitivity 1 at every input from 0 to 10.
            manager.SensitivityCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(10f, 1f));
            SetField(manager, "currentPlayerPoint", ScriptableObject.CreateInstance<PlayerPoint>());
            GameObject player = Child(scene, "Player");
            player.tag = "Player";
            player.AddComponent<PlayerHealth>();
            // The final kill cam is off so a killing shot does not start its camera sequence
            // during a test.
            player.AddComponent<CameraAnimations>().finalKillCamEnabled = false;
            GameObject body = Child(player, "Player_model");
            body.AddComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            Child(body, "hand");
            // Each key in guns becomes a WeaponObject child of the body with that name.
            foreach (string gun in guns) MakeGun(body, gun);
            GameObject eye = Child(player, "Camera");
            // The camera sits at y = 1, the height of an enemy's body box built by MakeEnemy.
            eye.transform.localPosition = Vector3.up; // at the enemy's body height
            Camera camera = eye.AddComponent<Camera>();
            CameraZoomController zoom = eye.AddComponent<CameraZoomController>();
            // The zoom controller's camera list holds only this camera; PlayerWeapon and
            // CameraRecoil below are given the same controller.
            SetField(zoom, "cameraSet", new[] { camera });
            player.AddComponent<CameraRecoil>();
            player.AddComponent<CameraShaker>();
            player.AddComponent<Fx_MuzzleFlash>();
            player.AddComponent<OpenDiveController>();
            player.AddComponent<ProjectileHitResolver>();
            player.AddComponent<BulletEmitter>();
            PlayerWeapon weapon = player.AddComponent<PlayerWeapon>();
            SetField(weapon, "cameraZoomController", zoom);
            SetField(weapon, "playerBody", body);
            SetField(weapon, "playerCamera", camera);
            PlayerSoundSet voice = ScriptableObject.CreateInstance<PlayerSoundSet>();
            // Both taunt chances are 0, so no random taunt plays after a headshot or kill.
            SetField(voice, "headshotTauntChance", 0f);
            SetField(voice, "killTauntChance", 0f);
            SetField(weapon, "playerSoundSet", voice);
            AimingUpgradeSet sight = MakeSight(player);
            sight.enemyHealthBars = Child(sight.gameObject, "bars").AddComponent<EnemyHealthBarManager>();
            SetField(weapon, "aimSign", sight.gameObject);
            player.GetComponent<CameraRecoil>().AimingUpgradeSet = sight;
            player.GetComponent<CameraRecoil>().cameraZoomController = zoom;
            // An empty bakedInGears array, and the three plain children below, give PlayerWeapon
            // non-null values for every field it is handed.
            SetField(weapon, "bakedInGears", new GearItem[0]);
            foreach (string f in new[] { "adrenalineRenderer", "knifeRenderer", "knifeCollider" }) SetField(weapon, f, Child(player, f));
            CameraController controller = player.AddComponent<CameraController>();
            controller.baseRotation = Vector3.zero;
            controller.playerWeapon = player;
            controller.playerWeaponComponent = weapon;
            return weapon;
        }

        /// A weapon's model under the player's body, named after its item key: bullet source, muzzle, mesh, animations, sounds.
        internal static WeaponObject MakeGun(GameObject body, string key)
        {
            // The gun's bullet source, muzzle and mesh are all empty children placed at the gun's
            // origin.
            WeaponObject gun = Child(body, key).AddComponent<WeaponObject>();
            gun.bulletSource = Child(gun.gameObject, "bulletSource");
            gun.muzzleFX = Child(gun.gameObject, "muzzle");
            gun.meshObject = Child(gun.gameObject, "mesh");
            gun.meshObject.AddComponent<SkinnedMeshRenderer>();
            gun.animations = ScriptableObject.CreateInstance<AnimationStateSet>();
            gun.sounds = ScriptableObject.CreateInstance<WeaponSoundsSet>();
            // Start, stop, between-shot and ricochet sounds are empty arrays, while shoot and echo
            // sounds hold one clip each.
            gun.sounds.startShootingSounds = gun.sounds.stopShootingSounds = gun.sounds.betweenShotsSounds = gun.sounds.ricochetSound = new AudioClip[0];
            gun.sounds.shootSounds = gun.sounds.echoSounds = new[] { new AudioClip() };
            return gun;
        }

        /// The mission scene's aiming parts for its player: the swipe area and zoom button; the level launched.
        protected PlayerWeapon BuildPlayerRig()
        {
            // Finds the player built by BuildMissionScene, so this needs that call first.
            PlayerWeapon weapon = Object.FindObjectOfType<PlayerWeapon>();
            GameObject player = weapon.gameObject;
            SwipeAreaButton swipe = new GameObject("SwipeArea").AddComponent<SwipeAreaButton>();
            // The swipe area is tied to the player object, so swipes rotate that player's camera.
            swipe.CameraControllerOwner = player;
            SwitchZoomButton zoomButton = new GameObject("ZoomButton").AddComponent<SwitchZoomButton>();
            zoomButton.sprite = zoomButton.gameObject.AddComponent<UISprite>();
            PlayerManager.instance.Launch(); // the loaded mission scene launches the level
            // Three frames let the launch and the new buttons settle before the test starts
            // shooting.
            EngineLoop.Tick(3);
            return weapon;
        }

        // An enemy 10 units ahead: a head box above a body box, each with the pointer to the enemy.
        protected Enemy MakeEnemy(string name, float x, float hp)
        {
            // Enemies stand at z = 10 on the x given; shots from z = 0 with a range of 50 reach
            // them.
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, 10f);
            go.AddComponent<SimpleHitController>();
            go.AddComponent<AnimationStateController>();
            Enemy enemy = go.AddComponent<Enemy>();
            // hp is written directly and customBalance is set, so the hp given here is used
            // instead of a balance asset; removeBodyAfterDeath stays false so a killed enemy
            // remains to be checked.
            SetField(enemy, "hp", hp);
            enemy.customBalance = true;
            enemy.removeBodyAfterDeath = false;
            // With 0.5-unit boxes the head spans y 1.55 to 2.05 and the body y 0.75 to 1.25, so a
            // shot at y 1.8 hits only the head and one at y 1 only the body.
            Part(go, "EnemyHead", new Vector3(x, 1.8f, 10f), enemy);
            Part(go, "Enemy", new Vector3(x, 1f, 10f), enemy);
            enemy.Spawn(null);
            return enemy;
        }

        /// <summary>
        /// Each part carries its own tag, the Enemies layer and an EnemyPointer, so a ray hitting
        /// that collider can be traced back to the enemy and told apart as head or body.
        /// </summary>
        static void Part(GameObject enemy, string tag, Vector3 at, Enemy pointer)
        {
            GameObject part = new GameObject(tag);
            part.transform.parent = enemy.transform;
            part.transform.position = at;
            part.tag = tag;
            part.layer = LayerMask.NameToLayer("Enemies");
            BoxCollider box = part.AddComponent<BoxCollider>();
            box.size = new Vector3(0.5f, 0.5f, 0.5f);
            part.AddComponent<EnemyPointer>().enemyPointer = pointer;
        }

        protected GameObject Shoot(float x, float y)
        {
            Vector3 hit;
            // Fires straight along +z from (x, y, 0) with a range of 50 and returns what Emit
            // returns; the tests read its tag and expect null when nothing is hit.
            GameObject obj = Emitter.Emit(new GameObject("bullet").transform, new Ray(new Vector3(x, y, 0f), Vector3.forward), 50f, out hit);
            // Three frames give the hit time to be applied before the caller reads the enemy's hp.
            EngineLoop.Tick(3);
            return obj;
        }

    }

    public class MissionTests : MissionSceneTest
    {
        /// <summary>
        /// Both enemies start at 200 hp; the head shot takes a from 200 to 100 (100 damage) and the
        /// body shot takes b from 200 to 150 (50 damage), which is why the head deals twice the
        /// body's damage here.
        /// </summary>
        [Fact]
        public void HeadShotDealsTheWeaponsHeadMultiplier_BodyShotTheBaseDamage()
        {
            BuildMissionScene();
            Enemy a = MakeEnemy("a", 0f, 200f), b = MakeEnemy("b", 5f, 200f);

            Assert.Equal("EnemyHead", Shoot(0f, 1.8f).tag);
            Assert.Equal(100f, a.currentHp);
            Assert.Equal("Enemy", Shoot(5f, 1f).tag);

            // a stays at 100 after the second shot, so the body shot hit only b.
            Assert.Equal(100f, a.currentHp);
            Assert.Equal(150f, b.currentHp);
            // x = 10 lies outside both enemies' boxes (half-width 0.25 around x 0 and x 5), so
            // nothing is hit.
            Assert.Null(Shoot(10f, 1f));
        }
    
        [Fact]
        public void KillTaskCompletesAtItsCount_AndFinishesTheChallenge()
        {
            // Each enemy has 100 hp, which one head shot removes at the 100 damage seen in the
            // test above.
            BuildMissionScene(kills: 2);
            MakeEnemy("a", 0f, 100f);
            MakeEnemy("b", 5f, 100f);
            int finished = 0;
            Evt.Register("ChallengeFinished", () => finished++);

            Shoot(0f, 1.8f);
            // After the first kill the count is 1 of 2, so the task is not done yet.
            Assert.False(KillTask.IsDone());
            Shoot(5f, 1.8f);
            Assert.True(KillTask.IsDone());
            Assert.False(ChallengeBalance.instance.HasMissionFailed());
            // Exactly one ChallengeFinished event, so the challenge ends once when the second kill
            // completes the task.
            Assert.Equal(1, finished);

        }

        // Job 18: the day's reload task counts the player's reloads in a mission.
        [Fact]
        public void AReloadInAMission_AdvancesTheReloadDailyTask()
        {
            // The tutorial is marked passed so the daily task manager can draw tasks.
            Galnovia.PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            // The saved entry is keyed with today's date in DailyTaskManager.dateFormat, so it
            // only applies on the day the test runs.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("NoSyncDailyTaskManager.SkippedTasks_" + System.DateTime.Now.ToString(DailyTaskManager.dateFormat), ";1^ReloadWeaponDailyTask^2;");
            DailyTaskManager tasks = DataAndRewardsTests.MakeDailyTaskManager();
            tasks.Initialize();
            BuildMissionScene();
            PlayerWeapon weapon = BuildPlayerRig();

            Assert.True(weapon.ShootStart());
            // Ten bullets at five a second take two seconds, so three seconds empty the clip with
            // a margin.
            EngineLoop.RunFor(3f); // the rifle's ten bullets at five a second
            weapon.ShootStop();
            Assert.True(weapon.IsReloading);
            // Eleven seconds cover the ten-second reload with one to spare.
            EngineLoop.RunFor(11f); // its ten-second reload
            Assert.Equal(10, weapon.CurrentWeaponBulletsLeft);
            // One finished reload moves the reload task's CurrentStep to 1.
            Assert.Equal(1, Assert.IsType<ReloadWeaponDailyTask>(tasks.CurrentTasks[0]).CurrentStep);
            Object.Destroy(tasks.gameObject); // the scene's end takes the tasks off the events
            EngineLoop.Tick();
        }

        // A duel over common targets ends when its last target is shot, and sends who scored most.
        [Fact]
        public void ATargetsDuelEndsAtItsLastTarget_AndSendsTheWinner()
        {
            BuildMissionScene();
            var go = new GameObject("Duel");
            // The duel is inactive while its private fields get a virtual shooter and two empty
            // target slots, so it wakes with them set.
            go.SetActive(false);
            var duel = go.AddComponent<PvPCommonTargetsDuel>();
            Set(duel, "_VirtualShooterGO", new GameObject("VirtualShooter"));
            Set(duel, "_targets", new AbstractTargetBoard[2]);
            go.SetActive(true);
            string result = null;
            EvtDelegate<string> onResult = r => result = r;
            // The handler is kept in a variable so the same delegate can be unregistered after the
            // two shots.
            Evt<string>.Register(PvPMissionBehaviour.Events.PvP_RESULT, onResult);

            // Two TARGET_SHOT events fill the duel's two targets: the player scores 5, the
            // opponent 3, so the player wins.
            Evt<float, GameObject, string>.Dispatch(AbstractTargetBoard.Events.TARGET_SHOT, 5f, null, "player");
            Evt<float, GameObject, string>.Dispatch(AbstractTargetBoard.Events.TARGET_SHOT, 3f, null, "Opponent");
            Evt<string>.Unregister(PvPMissionBehaviour.Events.PvP_RESULT, onResult);
            Assert.Equal("WINNER: player", result);
        }

        // With fog off at the start, the camera's fog shader gets its distances for the zoom once the player's weapon is loaded.
        [Fact]
        public void TheCamerasFogDistancesAreSetOnceTheWeaponLoads()
        {
            // Fog is off and the start distance is 100, with _FogNear first set to 0, so a value
            // of 100 afterwards can only come from the camera setup run when the weapon loads.
            RenderSettings.fog = false;
            RenderSettings.fogStartDistance = 100f;
            Shader.SetGlobalFloat("_FogNear", 0f);
            // The camera object exists before BuildMissionScene, so its CameraShaderReplacer is
            // already listening when the weapon loads.
            var eye = new GameObject("WeaponCamera"); // the mission scene's, ready before the player's weapon loads
            var zoom = eye.AddComponent<CameraZoomController>();
            Set(zoom, "cameraSet", new[] { eye.AddComponent<Camera>() });
            Set(eye.AddComponent<CameraShaderReplacer>(), "zoomController", zoom);
            BuildMissionScene();
            Assert.Equal(100f, Shader.GetGlobalFloat("_FogNear"));
        }

        // An enemy told to stop before its first planned action, with no idle action ahead, turns the last one idle.
        [Fact]
        public void AnEnemyStoppedBeforeItsFirstShot_GoesIdleOnItsLastAction()
        {
            BuildMissionScene();
            // The main camera under the player and the Dynamic object are made because the enemy's
            // shooting looks them up by name.
            new GameObject("Camera - Main").transform.SetParent(GameObject.FindWithTag("Player").transform, false);
            new GameObject("Dynamic");
            Enemy enemy = MakeEnemy("a", 0f, 100f);
            enemy.balance = EnemyBalance(100f);
            EnemyShooting shooting = enemy.gameObject.AddComponent<EnemyShooting>();
            // One frame lets EnemyShooting start before actions are added to it.
            EngineLoop.Tick();

            // Five seconds of shooting actions are planned, then stopped before any runs; the
            // current action is expected to be NOT_SHOOTING.
            shooting.AddShootingActions(5f);
            shooting.StopShooting();
            Assert.Equal(EnemyShootingActionType.NOT_SHOOTING, Get<EnemyShootingAction>(shooting, "currentShootingAction").type);
        }

        // A timed task counts the mission's time up to its finish and no further.
        [Fact]
        public void ATimedTaskStopsCountingAtTheMissionsFinish()
        {
            var task = ScriptableObject.CreateInstance<TaskMissionTime>();
            // OnEnter is called by hand because the task is not part of a loaded mission here.
            task.OnEnter();
            Evt.Dispatch(TaskMissionTime.challengeStarted);
            // Ten seconds run between the start and finish events; the five after the finish must
            // not be counted.
            EngineLoop.RunFor(10f);
            Evt.Dispatch(TaskMissionTime.challengeFinished);
            EngineLoop.RunFor(5f);
            task.OnExit();
            // Remains lies between 9 and 10, which allows for frame steps but excludes the 15
            // seconds a count past the finish would give.
            Assert.InRange(task.Remains(), 9, 10);
        }
    }
}

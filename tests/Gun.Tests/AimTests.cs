using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 4, the player's own aim and shot: the mission scene's player rig (camera controller, zoom camera, weapon with its
    /// gear under the body) aims by the swipe area's drag, zooms and fires through PlayerWeapon at an enemy in the crosshair.
    public class AimTests : MissionSceneTest
    {
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        [Fact]
        public void SwipeAimsAtTheEnemy_ZoomNarrowsTheView_ShotDamagesIt()
        {
            BuildMissionScene();
            Object.Destroy(GameObject.Find("Player"));
            Object.Destroy(GameObject.Find("PlayerManager"));
            Object.Destroy(GameObject.Find("Emitter"));
            EngineLoop.Tick();
            Errors.Clear(); // the base scene's player, replaced here by a whole one
            // The player's bullets, unlike the emitter's, draw a trail: the pool is filled again from a prefab with one.
            BulletsPool.instance._PlayerBulletPrefab.AddComponent<TrailRenderer>();
            ((System.Collections.IList)typeof(BulletsPool).GetField("_playerBullets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BulletsPool.instance)).Clear();
            BulletsPool.instance.Init();
            Rifle.itemKey = "rifle";
            Set(Rifle, "upgradesAccuracy", new[] { new GearItemUpgrade { theValue = 100f, powerIncrease = 60 } });
            Mission.RecommendedWeaponPower = 50; // a stronger weapon deals twice the recommended power
            Set(Rifle, "upgradesCooldown", new GearItemUpgrade[0]);
            Set(Rifle, "upgradesZoom", new GearItemUpgrade[0]);
            var none = new AnimationCurve();
            Rifle.recoilParameters = new RecoilParameters { accuracyMin = 100f, accuracyMax = 100f, recoilCurveX = none, recoilCurveY = none,
                positionOffsetCurve = none, zoomShakeCurveX = none, zoomShakeCurveY = none };
            Rifle.zoomFovMin = 20f;
            WeaponSkin skin = ScriptableObject.CreateInstance<WeaponSkin>();
            skin.inGameMaterialName = "rifle_black";
            Rifle.availableSkins = new[] { skin };

            var scene = new GameObject("Scene");
            scene.SetActive(false);
            PlayerManager manager = Child(scene, "PlayerManager").AddComponent<PlayerManager>();
            manager.enabled = false;
            manager.SensitivityCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(10f, 1f));
            GameObject player = Child(scene, "Player");
            player.tag = "Player";
            GameObject body = Child(player, "Player_model");
            body.AddComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            Child(body, "hand");
            WeaponObject gun = Child(body, "rifle").AddComponent<WeaponObject>();
            gun.bulletSource = Child(gun.gameObject, "bulletSource");
            gun.muzzleFX = Child(gun.gameObject, "muzzle");
            gun.meshObject = Child(gun.gameObject, "mesh");
            gun.meshObject.AddComponent<SkinnedMeshRenderer>();
            gun.animations = ScriptableObject.CreateInstance<AnimationStateSet>();
            gun.sounds = ScriptableObject.CreateInstance<WeaponSoundsSet>();
            gun.sounds.startShootingSounds = gun.sounds.stopShootingSounds = gun.sounds.betweenShotsSounds = gun.sounds.ricochetSound = new AudioClip[0];
            gun.sounds.shootSounds = gun.sounds.echoSounds = new[] { new AudioClip() };
            GameObject eye = Child(player, "Camera");
            eye.transform.localPosition = Vector3.up; // at the enemy's body height
            Camera camera = eye.AddComponent<Camera>();
            CameraZoomController zoom = eye.AddComponent<CameraZoomController>();
            Set(zoom, "cameraSet", new[] { camera });
            player.AddComponent<CameraRecoil>();
            player.AddComponent<CameraShaker>();
            player.AddComponent<Fx_MuzzleFlash>();
            player.AddComponent<OpenDiveController>();
            player.AddComponent<ProjectileHitResolver>();
            player.AddComponent<BulletEmitter>();
            PlayerWeapon weapon = player.AddComponent<PlayerWeapon>();
            Set(weapon, "cameraZoomController", zoom);
            Set(weapon, "playerBody", body);
            Set(weapon, "playerCamera", camera);
            AimingUpgradeSet sight = Child(player, "aimSign").AddComponent<AimingUpgradeSet>();
            sight.sightSizeCurve = sight.movementSightSizeCurve = new AnimationCurve();
            sight.left = Child(sight.gameObject, "left"); sight.right = Child(sight.gameObject, "right");
            sight.top = Child(sight.gameObject, "top"); sight.down = Child(sight.gameObject, "down");
            foreach (GameObject arm in new[] { sight.left, sight.right, sight.top, sight.down }) arm.AddComponent<UISprite>();
            sight.enemyHealthBars = Child(sight.gameObject, "bars").AddComponent<EnemyHealthBarManager>();
            Set(weapon, "aimSign", sight.gameObject);
            player.GetComponent<CameraRecoil>().AimingUpgradeSet = sight;
            player.GetComponent<CameraRecoil>().cameraZoomController = zoom;
            Set(weapon, "bakedInGears", new GearItem[0]);
            foreach (string f in new[] { "adrenalineRenderer", "knifeRenderer", "knifeCollider" }) Set(weapon, f, Child(player, f));
            CameraController controller = player.AddComponent<CameraController>();
            controller.baseRotation = Vector3.zero;
            controller.playerWeapon = player;
            controller.playerWeaponComponent = weapon;
            SwipeAreaButton swipe = new GameObject("SwipeArea").AddComponent<SwipeAreaButton>();
            swipe.CameraControllerOwner = player;
            SwitchZoomButton zoomButton = new GameObject("ZoomButton").AddComponent<SwitchZoomButton>();
            zoomButton.sprite = zoomButton.gameObject.AddComponent<UISprite>();
            scene.SetActive(true);
            Set(manager, "pause", 0); // as PlayerManager.Launch leaves it
            weapon.SetEquippedWeapons(new System.Collections.Generic.List<WeaponItem> { Rifle });
            EngineLoop.Tick(3);
            Assert.True(weapon.Initialized);

            Enemy enemy = MakeEnemy("a", 3f, 1000f);
            enemy.dontShowHealthBar = true;
            bool targeting = false;
            Evt<bool>.Register(PlayerWeapon.Events.TARGETTING_ENEMY, on => targeting = on);
            // The swipe area's drags turn the player until the crosshair lies on the enemy, 17 degrees to the right.
            for (int i = 0; i < 100 && !targeting; i++)
            {
                swipe.SendMessage("OnDrag", new Vector2(3f, 0f));
                EngineLoop.Tick();
            }
            Assert.True(targeting);
            Assert.InRange(player.transform.eulerAngles.y, 15f, 19f);

            zoomButton.SendMessage("OnClick");
            Assert.True(weapon.IsInZoomMode);
            Assert.False(weapon.SetZoomMode(true)); // already zoomed in
            EngineLoop.RunFor(1f);
            Assert.Equal(20f, camera.fieldOfView);

            int clip = weapon.CurrentWeaponBulletsLeft;
            Assert.True(weapon.ShootStart());
            EngineLoop.Tick(3);
            weapon.ShootStop();
            int shots = clip - weapon.CurrentWeaponBulletsLeft;
            Assert.True(shots > 0);
            Assert.Equal(1000f - 100f * shots, enemy.currentHp); // twice the recommended power for each body hit
        }
    }
}

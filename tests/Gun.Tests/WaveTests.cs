/*
 * Two scene tests drive game code by hand. The wave test builds a survival mission scene and a
 * soldier prefab with head and body colliders. It gives an EnemyWave three spawns and a limit of
 * one unit, starts the wave, advances time with EngineLoop.RunFor, and shoots with Shoot. It then
 * checks the spawn count and IsWaveDone after each kill. The trial tests use Briefing: it loads a
 * weapon trial through private Scenes helpers, runs the caller's scene parts, and builds and
 * starts an InGameWeaponTrialBriefing. They then press its buttons and compare the lent weapon
 * with the saved slots.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Gun.Tests
{
    /// Job 5: a survival wave on the mission scene of MissionTests. The test does PlayerManager.StartCurrentWave's part
    /// (wave.Start) and reads the wave's end as ProcessCurrentPlayerPoint does (IsWaveDone).
    public class WaveTests : MissionSceneTest
    {
        // An inactive enemy prefab with a head and a body box; a path with one point at x.
        static GameObject Prefab()
        {
            // The prefab stays inactive while its parts are added, so its components don't wake
            // until a copy is spawned.
            GameObject prefab = new GameObject("Soldier");
            prefab.SetActive(false);
            prefab.AddComponent<SimpleHitController>();
            Enemy enemy = prefab.AddComponent<Enemy>();
            // hp is a non-public field, so reflection sets it to 100.
            typeof(Enemy).GetField("hp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(enemy, 100f);
            enemy.customBalance = true;
            // Heights of 1.8 (head) and 1 (body) above the root are what Shoot(x, 1.8f) relies on
            // to hit the head. Each part is tagged with its own name and sits on the Enemies
            // layer. An EnemyPointer leads a hit collider back to the Enemy.
            foreach (var part in new[] { ("EnemyHead", 1.8f), ("Enemy", 1f) })
            {
                GameObject go = new GameObject(part.Item1);
                go.transform.parent = prefab.transform;
                go.transform.localPosition = new Vector3(0f, part.Item2, 0f);
                go.tag = part.Item1;
                go.layer = LayerMask.NameToLayer("Enemies");
                go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                go.AddComponent<EnemyPointer>().enemyPointer = enemy;
            }
            return prefab;
        }

        /// <summary>
        /// The path has a single waypoint at (x, 0, 10), so each spawn's enemy can be aimed at by
        /// its x alone.
        /// </summary>
        static Spawn SpawnOn(GameObject prefab, SpawnType type, float x, float delay)
        {
            EnemyPath path = new GameObject("path" + x).AddComponent<EnemyPath>();
            WayPoint point = ScriptableObject.CreateInstance<WayPoint>();
            point.position = new Vector3(x, 0f, 10f);
            path.Points.Add(point);
            Spawn spawn = Spawn.InstantiateNew();
            spawn.prefab = prefab;
            spawn.spawnType = type;
            spawn.path = path.gameObject;
            spawn.spawnDelay = delay;
            return spawn;
        }

        [Fact]
        public void SurvivalWave_SpawnsOnItsPaths_QueuesOverItsLimit_AndEndsWhenAllAreKilled()
        {
            BuildMissionScene(ChallengeMission.Type.survival, kills: 10);
            // PlayerManager is turned off, so the wave is moved only by the test's own calls.
            MonoSingleton<PlayerManager>.instance.enabled = false;
            Errors.Clear(); // the scene's player parts are not all built
            // The manager's balance is a freshly initialised BalanceGlobal, set before the wave
            // starts.
            BalanceGlobal global = ScriptableObject.CreateInstance<BalanceGlobal>();
            global.CreateInit();
            MonoSingleton<PlayerManager>.instance.balance = global;
            new GameObject("EnemiesPool").AddComponent<EnemiesPool>();
            new GameObject("Player container").AddComponent<EnemySwapPrefabs>();
            GameObject soldier = Prefab();
            GameObject set = new GameObject("Set");
            // The set holds just the soldier prefab, so the SpawnSet spawn also yields a soldier.
            set.AddComponent<SpawnSet>().Add(soldier, 100f);
            EnemyWave wave = ScriptableObject.CreateInstance<EnemyWave>();
            // Only one enemy may be alive at once. The wave waits 0.5 s before its first spawn.
            wave.maxUnitsLimit = 1;
            wave.minDieTime = wave.maxDieTIme = 1;
            wave.delayTime = 0.5f;
            // The spawns are a soldier at x 0 with no delay, the set at x 5 after 0.5 s, and a
            // soldier at x 9 with no delay. Only the x 9 spawn loses its path.
            wave.spawns = new List<Spawn> { SpawnOn(soldier, SpawnType.Enemy, 0f, 0f), SpawnOn(set, SpawnType.SpawnSet, 5f, 0.5f), SpawnOn(soldier, SpawnType.Enemy, 9f, 0f) };
            wave.spawns[2].path = null; // a spawn without a path is dropped
            int spawned = 0;
            Evt.Register("EnemySpawned", () => spawned++);

            wave.Start();
            // At 0.3 s the wave's 0.5 s delay is still running, so nothing has spawned.
            EngineLoop.RunFor(0.3f);
            Assert.Equal(0, spawned);
            EngineLoop.RunFor(1f);
            // One enemy at a time: the second spawn waits for the first path to be freed.
            Assert.Equal(1, spawned);
            // Starting the wave removed the pathless spawn, so two of the three spawns are left.
            Assert.Equal(2, wave.spawns.Count);
            Assert.Equal("EnemyHead", Shoot(0f, 1.8f).tag);
            // The second spawn is still pending, so the wave is not done after the first kill.
            Assert.False(wave.IsWaveDone());
            // With the first enemy dead the unit limit frees up, and the set's soldier spawns
            // within 1.2 s.
            EngineLoop.RunFor(1.2f);
            Assert.Equal(2, spawned);
            Assert.False(wave.IsWaveDone());
            Assert.Equal("EnemyHead", Shoot(5f, 1.8f).tag);
            // Both remaining spawns have been spawned and killed, so the wave now reports done.
            Assert.True(wave.IsWaveDone());
            Assert.Empty(Errors);
        }
    }

    /// Job 6: the weapon trial's briefing lends a weapon for the mission: gameplay gets it, the saved slots don't.
    public class WeaponTrialLendingTests : GameTest
    {
        [Fact]
        public void TrialBriefing_LendsAStrongerUnboughtWeaponToGameplay_AndLeavesTheSavedSlots()
        {
            // TrialWeapon is static, so a value left by an earlier test is cleared first.
            EquipmentManager.TrialWeapon = null;
            PlayerWeapon weapon = null;
            // The scene parts run after the trial is loaded and before the briefing is built. The
            // player gets the models of all three weapons it might be lent.
            InGameWeaponTrialBriefing briefing = Briefing(() =>
            {
                // The mission scene's player and manager, the models of the weapons it may be given under his body.
                GameObject scene = new GameObject("Scene");
                scene.SetActive(false);
                weapon = MissionSceneTest.MakePlayer(scene, "ak-47", "m60", "m1911");
                scene.SetActive(true);
            });
            // Only m60 is left in the briefing's list.
            Assert.Equal(new[] { "m60" }, briefing.survivalWeapons.ConvertAll(w => w.itemKey));

            briefing.playButton.gameObject.SendMessage("OnClick");
            // A few ticks let the click's effects reach the player's weapon.
            EngineLoop.Tick(3);

            Assert.Equal("m60", EquipmentManager.TrialWeapon.itemKey);
            Assert.Equal("m60", weapon.CurrentWeapon.itemKey);
            // The lent weapon reaches gameplay, while the saved weapon and pistol slots keep ak-47
            // and m1911 and the m60 stays unbought.
            Assert.Equal("ak-47", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
            Assert.Equal("m60", briefing.weaponNameLabel.text);
            Assert.Equal("m1911", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
            Assert.False(PersistentDataAccessors.ItemIsBought(EquipmentManager.TrialWeapon));
        }

        // A paid change of weapon with a single offer left draws that offer again (the "NewWeapon" animation's event
        // calls SetRandomItem) instead of drawing forever for another one.
        [Fact]
        public void TrialBriefing_AChangeWithOneOfferLeft_OffersItAgain()
        {
            // One unit of hard currency pays for exactly one change.
            InGameWeaponTrialBriefing briefing = Briefing(() => UserPreferences.HardCurrency = 1);
            Assert.Equal("m60", briefing.weaponNameLabel.text); // the only stronger one

            briefing.changeWeaponButton.gameObject.SendMessage("OnClick");
            // SetRandomItem is called directly, standing in for the animation event.
            briefing.SetRandomItem();

            // The change is paid even though it draws the same offer.
            Assert.Equal(0, UserPreferences.HardCurrency);
            Assert.Equal("m60", briefing.weaponNameLabel.text);
        }

        /// The weapon trial loaded with ak-47 and m1911 equipped, the scene's own parts, then the started briefing,
        /// which offers ak-47 (power 100), m60 and m1911: only the m60 is stronger.
        static InGameWeaponTrialBriefing Briefing(System.Action sceneParts)
        {
            // The flags reach Scenes' non-public static helpers, Gears and World.
            const BindingFlags All = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            GearItemCollection gears = (GearItemCollection)typeof(Scenes).GetMethod("Gears", All).Invoke(null, null);
            ChallengeMissionSet world = (ChallengeMissionSet)typeof(Scenes).GetMethod("World", All).Invoke(null, null);
            GameObject equipment = new GameObject("EquipmentManager");
            // The manager is built inactive so that it wakes only after its gear collection is
            // set.
            equipment.SetActive(false);
            Scenes.Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", gears);
            equipment.SetActive(true);
            new GameObject("ChallengeBalance").AddComponent<ChallengeBalance>();
            new GameObject("GearPreviewMeister").AddComponent<GearPreviewMeister>();
            PersistentDataAccessors.EquipItemToSlot("weapon", "ak-47");
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
            Galnovia.PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            // The first sniper mission is turned into a weapon trial and loaded as the current
            // challenge.
            ChallengeMission trial = world.sniper[0];
            trial.missionType = ChallengeMission.Type.weaponTrial;
            ChallengeBalance.instance.LoadChallenge(trial, world);
            sceneParts();

            GameObject go = new GameObject("WeaponTrialBriefing");
            // The briefing object stays inactive until every field is filled in, and is activated
            // at the end.
            go.SetActive(false);
            go.AddComponent<Animator>();
            InGameWeaponTrialBriefing briefing = go.AddComponent<InGameWeaponTrialBriefing>();
            briefing.survivalWeapons = new List<WeaponItem>();
            foreach (string key in new[] { "ak-47", "m60", "m1911" }) briefing.survivalWeapons.Add((WeaponItem)gears.items.Find(i => i.itemKey == key));
            // The weights pair with survivalWeapons in order: ak-47 5, m60 1, m1911 5.
            briefing.weaponChanceMultiplier = new List<int> { 5, 1, 5 };
            briefing.playButton = Child<UIButtonDelegate>(go, "Play");
            briefing.changeWeaponButton = Child<UIButtonDelegate>(go, "Change");
            briefing.weaponIcon = Child<UITexture>(go, "Icon");
            GameObject icons = new GameObject("2D");
            icons.AddComponent<UITexture>();
            icons.AddComponent<UITexture>();
            GameObject preview = new GameObject("Preview");
            // The preview wakes only after its private 2D, loader and 3D objects are set.
            preview.SetActive(false);
            preview.transform.SetParent(briefing.weaponIcon.transform, false);
            GearPreview gearPreview = preview.AddComponent<GearPreview>();
            Scenes.Set(gearPreview, "_Preview2D_GO", icons);
            Scenes.Set(gearPreview, "_Preview2D_Loader", new GameObject("Loader"));
            Scenes.Set(gearPreview, "_Preview3D_GO", new GameObject("3D"));
            preview.SetActive(true);
            foreach (string label in new[] { "headerLabel", "weaponNameLabel", "weaponTierLabel", "firepowerLabel", "accuracyLabel",
                         "firerateLabel", "clipSizeLabel", "reloadLabel", "changePriceLabel" })
                Scenes.Set(briefing, label, Child<UILabelExt>(go, label));
            go.SetActive(true);
            // One tick runs the briefing's start, so it has already made its offer when returned.
            EngineLoop.Tick();
            return briefing;
        }
    }
}

using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 12, boosts in a mission: the HUD's boost buttons use the bought items on the mission's player.
    public class BoostUseTests : MissionSceneTest
    {
        GameObject hud;

        static T Item<T>(string key) where T : GearItem
        {
            T item = ScriptableObject.CreateInstance<T>();
            item.itemKey = item.name = key;
            GameTest.Set(item, "price", 2);
            return item;
        }

        /// The HUD's boost panel (inactive until its items are set).
        BoostItemDisplay Hud()
        {
            hud = new GameObject("Boosts");
            hud.SetActive(false);
            BoostItemDisplay boosts = hud.AddComponent<BoostItemDisplay>();
            foreach (FieldInfo f in typeof(BoostItemDisplay).GetFields())
                if (f.FieldType == typeof(UILabel) || f.FieldType == typeof(UIButtonDelegate) || f.FieldType == typeof(UISprite) || f.FieldType == typeof(AudioSource))
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(hud.transform, false);
                    f.SetValue(boosts, child.AddComponent(f.FieldType));
                }
            return boosts;
        }

        // A medkit tap restores its share of the start health and takes one medkit; at full health a tap takes none.
        [Fact]
        public void AMedkitTapRestoresHealthAndTakesOneMedkit()
        {
            BuildMissionScene();
            MedikitItem medkit = Item<MedikitItem>(UserPreferences.MEDKIT_KEY);
            UserPreferences.Medkits = 3;
            BoostItemDisplay boosts = Hud();
            boosts.medkitItem = medkit;
            hud.SetActive(true);
            EngineLoop.Tick();
            Assert.Equal("3", boosts.medkits.text);

            PlayerHealth health = Object.FindObjectOfType<PlayerHealth>();
            Errors.Clear(); // the scene parts not built here log on waking
            health.playerSoundSet = ScriptableObject.CreateInstance<PlayerSoundSet>();
            health.playerSoundSet.beingHitSoundChance = 0f;
            health.TakeDamage(health.HealthValue * 0.6f, Vector3.zero);
            Assert.Equal(0.4f, health.Health, 3);
            boosts.medkitDelegate.SendMessage("OnClick");
            Assert.Equal(0.9f, health.Health, 3);
            Assert.Equal((2, "2"), (UserPreferences.Medkits, boosts.medkits.text));

            boosts.medkitDelegate.SendMessage("OnClick");
            boosts.medkitDelegate.SendMessage("OnClick");
            Assert.Equal(1f, health.Health, 3);
            Assert.Equal((1, "1", 2), (UserPreferences.Medkits, boosts.medkits.text, UserPreferences.LifeTimeMedkits));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A grenade tap throws one from the hand: it hurts the enemies within its radius, not those beyond, and a second
        // tap while the first is still in the hand throws nothing and takes none. An adrenaline tap, once the syringe is
        // injected, slows time down to a quarter.
        [Fact]
        public void GrenadeAndAdrenalineTaps_ThrowAGrenadeThatHurtsTheEnemiesAround_AndSlowTimeDown()
        {
            BuildMissionScene();
            PlayerWeapon weapon = BuildPlayerRig();
            GrenadeItem grenade = Item<GrenadeItem>(UserPreferences.GRENADE_KEY);
            BulletTimeItem adrenaline = Item<BulletTimeItem>(UserPreferences.ADRENALINE_KEY);
            UserPreferences.Grenades = 2;
            UserPreferences.Adrenalines = 1;
            BoostItemDisplay boosts = Hud();
            boosts.grenadeItem = grenade;
            boosts.adrenilneItem = adrenaline;
            boosts.medkitItem = boosts.spotterItem = grenade; // the labels the panel fills for all its boosts
            hud.SetActive(true);

            // The grenade prefab and the hand bone, as the mission scene's player holds them.
            var prefab = new GameObject("HandGrenade");
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            HandGrenade fuse = prefab.AddComponent<HandGrenade>();
            fuse.explosionDelay = 1f;
            fuse.explosionRadius = 8f;
            fuse.damageMultiplier = 2f;
            fuse.glow = new GameObject("glow").AddComponent<ParticleEmitter>();
            fuse.sparks = new GameObject("sparks").AddComponent<ParticleEmitter>();
            fuse.smoke = new GameObject("smoke").AddComponent<ParticleSystem>();
            fuse.audioSource = new GameObject("boom").AddComponent<AudioSource>();
            foreach (Component part in new Component[] { fuse.glow, fuse.sparks, fuse.smoke, fuse.audioSource }) part.transform.SetParent(prefab.transform);
            Set(weapon, "grenadePrefab", prefab);
            var bone = new GameObject("grenadeBone");
            bone.transform.SetParent(weapon.transform);
            bone.transform.position = new Vector3(0f, 1f, 5f);
            Set(weapon, "grenadeBone", bone);
            prefab.SetActive(false);
            var dynamic = new GameObject("Dynamic");
            Enemy near = MakeEnemy("near", 0f, 500f), far = MakeEnemy("far", 20f, 500f);
            foreach (Enemy enemy in new[] { near, far })
            {
                enemy.transform.SetParent(dynamic.transform);
                enemy.dontShowHealthBar = true;
                enemy.GetComponent<AnimationStateController>().stateSet = ScriptableObject.CreateInstance<AnimationStateSet>();
            }
            EngineLoop.Tick();
            Errors.Clear(); // the scene parts not built here log on waking

            boosts.grenadeDelegate.SendMessage("OnClick");
            EngineLoop.Tick();
            boosts.grenadeDelegate.SendMessage("OnClick");
            Assert.Equal((1, "1", 1), (UserPreferences.Grenades, boosts.grenades.text, UserPreferences.LifeTimeGrenade));
            EngineLoop.RunFor(1.5f);
            Assert.Equal(500f - 2f * Mission.RecommendedWeaponPower, near.currentHp);
            Assert.Equal(500f, far.currentHp);
            Assert.Null(GameObject.Find("HandGrenade(Clone)"));

            boosts.adrenilneDelegate.SendMessage("OnClick");
            Assert.Equal((0, "0"), (UserPreferences.Adrenalines, boosts.adrenalines.text));
            Assert.Equal(1f, Time.timeScale);
            EngineLoop.RunFor(1.5f);
            Assert.Equal(0.25f, Time.timeScale);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

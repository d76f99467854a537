using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 12, boosts in a mission: the HUD's boost buttons use the bought items on the mission's player.
    public class BoostUseTests : MissionSceneTest
    {
        // A medkit tap restores its share of the start health and takes one medkit; at full health a tap takes none.
        [Fact]
        public void AMedkitTapRestoresHealthAndTakesOneMedkit()
        {
            BuildMissionScene();
            MedikitItem medkit = ScriptableObject.CreateInstance<MedikitItem>();
            medkit.itemKey = medkit.name = UserPreferences.MEDKIT_KEY;
            ShopTests.Set(medkit, "price", 2);
            var gear = ScriptableObject.CreateInstance<GearItemCollection>();
            gear.items.Add(medkit);
            var em = new GameObject("EquipmentManager");
            em.SetActive(false);
            ShopTests.Set(em.AddComponent<EquipmentManager>(), "allGearsCollection", gear);
            em.SetActive(true);
            UserPreferences.Medkits = 3;

            var hud = new GameObject("Boosts");
            hud.SetActive(false);
            BoostItemDisplay boosts = hud.AddComponent<BoostItemDisplay>();
            foreach (FieldInfo f in typeof(BoostItemDisplay).GetFields())
                if (f.FieldType == typeof(UILabel) || f.FieldType == typeof(UIButtonDelegate) || f.FieldType == typeof(UISprite) || f.FieldType == typeof(AudioSource))
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(hud.transform, false);
                    f.SetValue(boosts, child.AddComponent(f.FieldType));
                }
            boosts.medkitItem = medkit;
            hud.SetActive(true);
            EngineLoop.Tick();
            Assert.Equal("3", boosts.medkits.text);

            PlayerHealth health = Object.FindObjectOfType<PlayerHealth>();
            health.gameObject.AddComponent<CameraShaker>();
            health.Awake(); // woken again now the mission is loaded, as in the mission scene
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
    }
}

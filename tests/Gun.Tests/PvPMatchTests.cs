using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gun.PvP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Gun.Tests
{
    /// Job 8, PvP deathmatch: the PvP screen's start button connects, the lobby fills with bots and the map loads.
    public class PvPMatchTests : OnlineTest
    {
        readonly List<string> scenes = new List<string>();

        public PvPMatchTests()
        {
            SceneManager.SceneBuilder = name => { scenes.Add(name); Scenes.Build(name); };
            // The persistent managers of the first scene, without its controller (which would go on to the splash).
            Scenes.Build(Scenes.First);
            Object.DestroyImmediate(GameObject.Find("UI Root"));
            foreach (WeaponItem weapon in Get<GearItemCollection>(EquipmentManager.Instance, "allGearsCollection").items.OfType<WeaponItem>())
            {
                var skin = ScriptableObject.CreateInstance<WeaponSkin>();
                skin.uniqueKey = weapon.itemKey + "_default";
                weapon.availableSkins = new[] { skin };
            }
            PersistentDataAccessors.EquipItemToSlot("weapon", "ak-47"); // as the tutorial leaves them
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            BundleDownloadManager.Instance.StartCoroutine(BundleDownloadManager.Instance.Initialize()); // as the first scene does
            EngineLoop.RunInitializeOnLoadMethods(typeof(PhotonMultiplayerManager).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public override void Dispose()
        {
            SceneManager.SceneBuilder = null;
            Application.internetReachability = NetworkReachability.NotReachable;
            // The managers unregister their static event listeners when destroyed; a reset alone would leave them listening.
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            EngineLoop.Tick();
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

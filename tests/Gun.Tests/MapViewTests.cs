using System;
using System.Reflection;
using Gun.Map;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 3, the world map: browsing to a world shows its missions; a world after an unfinished one stays locked.
    public class MapViewTests : GameTest
    {
        const BindingFlags All = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public MapViewTests()
        {
            BackButtonManager.viewHistoryList.Clear();
            BackButtonManager._lastView = string.Empty;
            MapView.OverrideCurrentWorld = false;
            MapView.CurrentMission = null;
            // No badge controller in this scene: drop handlers a controller of an earlier test left on the spec-op event.
            ((System.Collections.IDictionary)typeof(EvtBase<EvtDelegate<bool>>).GetField("listeners", All).GetValue(null)).Remove(MapView.Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE);
        }

        public override void Dispose()
        {
            AssetBundles.AssetBundleManager.AssetSource = null;
            // The views take their handlers off the static events when destroyed, as at the scene's end.
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) if (go.transform.parent == null) UnityEngine.Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }


        /// The scene's part under a component: each reference field left empty gets a child holding what it points at.
        static T Fill<T>(T c, int depth, params string[] skip) where T : Component
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type t = f.FieldType;
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
                if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t == typeof(Transform))) continue;
                if (!serialized || Array.IndexOf(skip, f.Name) >= 0 || (UnityEngine.Object)f.GetValue(c) != null) continue;
                var go = new GameObject(f.Name);
                go.transform.SetParent(c.transform, false);
                f.SetValue(c, t == typeof(GameObject) ? (object)go : depth > 0 ? Fill(go.AddComponent(t), depth - 1) : go.AddComponent(t));
            }
            return c;
        }

        static UINode Node(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var view = new GameObject(name + "View");
            view.transform.SetParent(go.transform, false);
            view.SetActive(false);
            var node = go.AddComponent<UINode>();
            node.view = view;
            node.trackHistory = true;
            node.hideParent = name != "mainScreen";
            return node;
        }

        static ChallengeMissionSet World(string key, int missions)
        {
            var set = (ChallengeMissionSet)typeof(Scenes).GetMethod("World", All).Invoke(null, null);
            set.uniqueKey = set.missionSetName = set.missionNameLocalizationKey = key;
            set.missions.RemoveRange(missions, set.missions.Count - missions);
            return set;
        }

        /// The map scene: two worlds (city, metro), the equipment, the UI map whose world view holds the map view,
        /// and a button on the main screen that opens the first world.
        static (ChallengeMissionSet city, ChallengeMissionSet metro, MapView map, MissionView missions, GameObject lockScreen, UIMapButton button) MapScene()
        {
            var city = World("city", 5);
            var metro = World("metro", 3);
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = (RanksDefinition)typeof(Scenes).GetMethod("Ranks", All).Invoke(null, null);
            assets.allWorldsMissions = ScriptableObject.CreateInstance<AllChallengeMissions>();
            assets.allWorldsMissions.missionSets.AddRange(new[] { city, metro });
            var equipment = new GameObject("EquipmentManager");
            equipment.SetActive(false);
            var gears = (GearItemCollection)typeof(Scenes).GetMethod("Gears", All).Invoke(null, null);
            Scenes.Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", gears);
            equipment.SetActive(true);
            PersistentDataAccessors.EquipItemToSlot("weapon", "ak-47");
            PersistentDataAccessors.EquipItemToSlot("pistol", "m1911");
            var preview = new GameObject("GearPreview");
            preview.SetActive(false);
            var icons = new GameObject("2D");
            icons.transform.SetParent(preview.transform, false);
            icons.AddComponent<UITexture>();
            icons.AddComponent<UITexture>();
            var previewer = preview.AddComponent<GearPreview>();
            Scenes.Set(previewer, "_Preview2D_GO", icons);
            Fill(previewer, 0);
            preview.SetActive(true);
            Scenes.Set(new GameObject("GearPreviewMeister").AddComponent<GearPreviewMeister>(), "_GearPreviewPrefab", preview);
            var model = new GameObject("WeaponModel");
            new GameObject("Mesh").AddComponent<SkinnedMeshRenderer>().transform.SetParent(model.transform, false);
            AssetBundles.AssetBundleManager.AssetSource = name => model;
            new GameObject("GearLoader").AddComponent<GearLoader>();
            var iconsStore = new GameObject("GearIconsStore");
            iconsStore.SetActive(false);
            Scenes.Set(Fill(iconsStore.AddComponent<GearIconsStore>(), 0), "_ParentForScreenshot", iconsStore.transform);
            iconsStore.SetActive(true);
            var glow = new GameObject("GlowRenderer");
            glow.SetActive(false);
            Scenes.Set(glow.AddComponent<GlowRenderer>(), "blurShader", Shader.Find("Blur"));
            glow.SetActive(true);
            var ui = new GameObject("UUI");
            ui.SetActive(false);
            Fill(ui.AddComponent<UUI>(), 0);
            ui.SetActive(true);
            new GameObject("Ads").AddComponent<AdVedioCallBack>();

            var root = new GameObject("UIMap");
            UINode main = Node("mainScreen", root.transform);
            UINode worlds = Node("worldView", main.transform);
            var mapGo = new GameObject("MapView");
            mapGo.transform.SetParent(worlds.view.transform, false);
            MapView map = mapGo.AddComponent<MapView>();
            var briefingGo = new GameObject("Briefing");
            briefingGo.transform.SetParent(mapGo.transform, false);
            BriefingPanel briefing = Fill(briefingGo.AddComponent<BriefingPanel>(), 0, "stars", "energy", "newLabel");
            briefing.missionLockedButton.AddComponent<UIButtonDelegate>();
            Scenes.Set(map, "briefing", briefing);
            Fill(map, 3);
            var lockScreen = Get<GameObject>(map, "lockScreen");
            lockScreen.AddComponent<UITexture>();
            foreach (string label in new[] { "LockscreenWorldTitle", "LockscreenMessage" })
                new GameObject(label).AddComponent<UILabel>().transform.SetParent(lockScreen.transform, false);
            MissionView missions = Fill(new GameObject("MissionView").AddComponent<MissionView>(), 0, "briefing");
            missions.transform.SetParent(briefing.transform, false);
            root.AddComponent<UIMap>().defaultDefaultView = "mainScreen";
            EngineLoop.Tick();

            var button = new GameObject("cityButton");
            button.transform.SetParent(main.view.transform, false);
            var mapButton = button.AddComponent<UIMapButton>();
            Scenes.Set(mapButton, "viewName", "worldView");
            Scenes.Set(mapButton, "setWorld", 0);
            return (city, metro, map, missions, lockScreen, mapButton);
        }

        [Fact]
        public void BrowsingToAWorldShowsItsMissions_AndAWorldAfterAnUnfinishedOneStaysLocked()
        {
            var (city, metro, map, missions, lockScreen, mapButton) = MapScene();
            GameObject button = mapButton.gameObject;
            city.CurrentPrimary = 2;
            button.SendMessage("OnClick");
            EngineLoop.Tick(5);

            Assert.Equal("worldView", UIMap.instance.CurrentView);
            Assert.Equal("CITY", Get<UILabel>(map, "worldName").text);
            Assert.Equal("MAPSTAGE 1", Get<UILabel>(map, "stageNumber").text);
            Assert.Same(city.missions[2], MapView.CurrentMission);
            Assert.Contains(" 3/5", missions.missionCounter.text);
            Assert.False(lockScreen.activeSelf);

            Get<UIButtonDelegate>(map, "nextWorldButton").gameObject.SendMessage("OnClick");
            EngineLoop.Tick(2);
            Assert.Equal(1, MapView.CurrentWorld);
            Assert.True(lockScreen.activeSelf);
            Assert.Equal("locked", Get<UILabel>(map, "lockedWorldLabel").text);
            Assert.Equal("metrotoUnlock", lockScreen.transform.Find("LockscreenMessage").GetComponent<UILabel>().text);
            Assert.False(Get<GameObject>(map, "leftPanelWithButtons").activeSelf);
            Assert.Contains(" 3/5", missions.missionCounter.text);

            city.CurrentPrimary = 5;
            UIMap.GoBack();
            EngineLoop.Tick();
            Scenes.Set(mapButton, "setWorld", 1);
            button.SendMessage("OnClick");
            EngineLoop.Tick(2);
            Assert.False(lockScreen.activeSelf);
            Assert.Equal("METRO", Get<UILabel>(map, "worldName").text);
            Assert.Equal("MAPSTAGE 2", Get<UILabel>(map, "stageNumber").text);
            Assert.Contains(" 1/3", missions.missionCounter.text);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // The spec ops story comes up on a world with spec ops open; closing it marks the mission introduced and does not show it again.
        [Fact]
        public void TheSpecOpsStoryClosedOnTheMap_IsNotShownAgain()
        {
            var scene = MapScene();
            ShopTests.Make<PopupLoader>("Popups", null, "Camera2D", new GameObject("2D").AddComponent<Camera>(), "Camera3D", new GameObject("3D").AddComponent<Camera>());
            var prefab = new GameObject("StoryPopup");
            prefab.SetActive(false);
            Fill(prefab.AddComponent<StoryPopup>(), 0).gameObject.AddComponent<Animator>();
            Func<string, UnityEngine.Object> assets = AssetBundles.AssetBundleManager.AssetSource;
            AssetBundles.AssetBundleManager.AssetSource = name => name == "StoryPopup-Prefab" ? prefab : assets(name);
            scene.city.specOps[0].missionScene.localizedNameKey = "citySpecOps1"; // its name, as the mission's asset holds it
            scene.city.CurrentPrimary = 8;
            scene.button.SendMessage("OnClick");
            EngineLoop.Tick(5);

            StoryPopup popup = StoryPopup.Instance;
            Assert.True(popup.gameObject.activeSelf);
            var tap = Get<UIButtonDelegate>(popup, "_TapToCloseButton");
            UIButtonDelegate.UIDelegate shown = tap.onClickHandler;
            tap.gameObject.SendMessage("OnClick");
            popup.GetComponent<Animator>().Play("Hidden"); // the hide animation ends
            EngineLoop.Tick(3);

            Assert.Same(shown, tap.onClickHandler); // the close did not show the story again (a showing re-wires this)
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
            Assert.False(popup.gameObject.activeSelf);
            Assert.True(scene.city.specOps[0].Introduced);
        }
    }
}

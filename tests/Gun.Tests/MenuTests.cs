using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Menus: navigation and back, settings, language, notifications, debug console, quit.
    public class MenuTests : GameTest
    {
        readonly List<string> shown = new List<string>();
        readonly List<string> events = new List<string>();

        public MenuTests()
        {
            Evt<string>.Register(UIMap.UIMAP_SHOW_NODE_EVENT, OnShown);
            Evt<string, string>.Register("GameAnalytics.GameSettingsChange", OnSettings);
            Evt<float>.Register("swipeSensitivityChanged", OnSensitivity);
            Evt.Register("controlsTypeChanged", OnControls);
            BackButtonManager.viewHistoryList.Clear();
            BackButtonManager._lastView = string.Empty;
        }

        public override void Dispose()
        {
            Evt<string>.Unregister(UIMap.UIMAP_SHOW_NODE_EVENT, OnShown);
            Evt<string, string>.Unregister("GameAnalytics.GameSettingsChange", OnSettings);
            Evt<float>.Unregister("swipeSensitivityChanged", OnSensitivity);
            Evt.Unregister("controlsTypeChanged", OnControls);
            base.Dispose();
        }

        void OnShown(string node) { shown.Add(node); }
        void OnSettings(string setting, string how) { events.Add(setting + ":" + how); }
        void OnSensitivity(float value) { events.Add("sensitivity:" + value); }
        void OnControls() { events.Add("controls:" + UserPreferences.currentControlsType); }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        // The menu scene's screen tree: mainScreen with its screens under it, each node with its own view.
        Dictionary<string, UINode> MenuMap()
        {
            var nodes = new Dictionary<string, UINode>();
            var root = new GameObject("UIMap");
            var main = Node("mainScreen", root.transform, nodes);
            foreach (string name in new[] { "worldView", "arsenalUI", "crates", "packs", "coins", "pvp", "shootingRange", "achievements", "overview" })
                Node(name, main.transform, nodes);
            new GameObject("Ads").AddComponent<AdVedioCallBack>();
            root.AddComponent<UIMap>().defaultDefaultView = "mainScreen";
            EngineLoop.Tick();
            return nodes;
        }

        static UINode Node(string name, Transform parent, Dictionary<string, UINode> nodes)
        {
            var go = Child(name, parent);
            var view = Child(name + "View", go.transform);
            view.SetActive(false);
            var node = go.AddComponent<UINode>();
            node.view = view;
            node.trackHistory = true;
            node.hideParent = name != "mainScreen";
            nodes[name] = node;
            return node;
        }

        static bool Visible(Dictionary<string, UINode> nodes, string name) { return nodes[name].view.activeSelf; }

        [Fact]
        public void ShowingScreensAndGoingBackReturnsToTheOneBefore()
        {
            var nodes = MenuMap();
            Assert.True(Visible(nodes, "mainScreen"));

            UIMap.Show("worldView");
            EngineLoop.Tick();
            UIMap.Show("crates");
            EngineLoop.Tick();
            Assert.True(Visible(nodes, "crates"));
            Assert.False(Visible(nodes, "worldView"));
            Assert.False(Visible(nodes, "mainScreen"));
            Assert.Equal("crates", UIMap.instance.CurrentView);
            Assert.Contains(Log, l => l.Contains("showFullAd") && l.Contains("13"));

            UIMap.GoBack();
            EngineLoop.Tick();
            Assert.Equal("worldView", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "worldView"));
            Assert.False(Visible(nodes, "crates"));
            UIMap.GoBack();
            EngineLoop.Tick();
            UIMap.GoBack();
            EngineLoop.Tick();
            Assert.Equal("mainScreen", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "mainScreen"));
            Assert.Equal(new[] { "mainScreen", "worldView", "crates", "worldView", "mainScreen", "mainScreen" }, shown);
            Assert.Contains(Log, l => l.Contains("hiddenVideoIcon"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnUnknownScreenNameIsLoggedAndTheScreenStays()
        {
            var nodes = MenuMap();
            UIMap.Show("arsenal");
            EngineLoop.Tick();
            Assert.Equal("mainScreen", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "mainScreen"));
            Assert.Contains(Errors, e => e.Contains("node name: arsenal"));
        }

        [Fact]
        public void MapButtonsOpenTheirScreenUnlessDisabled()
        {
            var nodes = MenuMap();
            var button = Child("worldButton", nodes["mainScreen"].view.transform);
            nodes["mainScreen"].view.SetActive(true);
            var map = button.AddComponent<UIMapButton>();
            Set(map, "viewName", "worldView");

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal("worldView", UIMap.instance.CurrentView);

            map.IsEnabled = false;
            UIMap.Show("pvp");
            EngineLoop.Tick();
            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal("pvp", UIMap.instance.CurrentView);
        }

        [Fact]
        public void EscapeReturnsToTheViewBefore()
        {
            var nodes = MenuMap();
            var manager = new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
            var back = new GameObject("BackButton");
            var map = back.AddComponent<UIMapButton>();
            Set(map, "viewName", "back");
            Set(map, "goBack", true);
            Set(map, "backButtonManager", manager);
            back.AddComponent<OnClickOnBackButton>();
            EngineLoop.Tick();
            UIMap.Show("arsenalUI");
            EngineLoop.Tick(2);
            UIMap.Show("packs");
            EngineLoop.Tick(2);

            Input.SetKeyDown(KeyCode.Escape);
            EngineLoop.Tick(2);
            Assert.Equal("arsenalUI", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "arsenalUI"));
            Assert.False(Visible(nodes, "packs"));
        }
    }
}

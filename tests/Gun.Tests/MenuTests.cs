/*
 * Drives the menu-side components through one scenario per test, from screen navigation and its
 * back history to settings, localization, the debug console, developer options, reminders and
 * badges. The constructor subscribes four recorders to static events and Dispose removes them, so
 * each test sees only what its own run raised: shown gathers the node names UIMap announces, and
 * events gathers settings changes as text. Each scene is built from bare GameObjects, mostly kept
 * inactive while their fields are assigned and activated afterwards, so the components start with
 * that wiring in place. EngineLoop.Tick and RunFor then advance frames so start-up and per-frame
 * code run before the assertions read the result.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Menus: navigation and back, settings, language, notifications, debug console, quit.
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Every node name UIMap announces through its show event, in order; repeats are kept, so
        /// showing one screen twice appears twice.
        /// </summary>
        readonly List<string> shown = new List<string>();
        /// <summary>
        /// Settings changes as text in arrival order, for example "controls:GYRO" from OnControls
        /// and "gameControls:user_change" from OnSettings.
        /// </summary>
        readonly List<string> events = new List<string>();

        public MenuTests()
        {
            // The handlers go onto static event channels, so they outlive this instance unless
            // Dispose unregisters the same method groups.
            Evt<string>.Register(UIMap.UIMAP_SHOW_NODE_EVENT, OnShown);
            Evt<string, string>.Register("GameAnalytics.GameSettingsChange", OnSettings);
            Evt<float>.Register("swipeSensitivityChanged", OnSensitivity);
            Evt.Register("controlsTypeChanged", OnControls);
            // The back-button history is static; clearing it and the last view keeps screens
            // opened by an earlier test out of the Escape scenario.
            BackButtonManager.viewHistoryList.Clear();
            BackButtonManager._lastView = string.Empty;
        }

        /// <summary>
        /// Unregisters with the same method groups that were registered, then lets the base class
        /// finish its own cleanup.
        /// </summary>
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
        /// <summary>
        /// Reads the preference when the event fires, so the recorded text shows the type already
        /// in effect after the switch.
        /// </summary>
        void OnControls() { events.Add("controls:" + UserPreferences.currentControlsType); }

        /// <summary>
        /// Passing false for worldPositionStays keeps the new object's local transform values as
        /// they are under the parent.
        /// </summary>
        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        // The menu scene's screen tree: mainScreen with its screens under it, each node with its own view.
        Dictionary<string, UINode> MenuMap()
        {
            // Returned by name so each test can check a screen's view directly through Visible.
            var nodes = new Dictionary<string, UINode>();
            var root = new GameObject("UIMap");
            var main = Node("mainScreen", root.transform, nodes);
            foreach (string name in new[] { "worldView", "arsenalUI", "crates", "packs", "coins", "pvp", "shootingRange", "achievements", "overview" })
                Node(name, main.transform, nodes);
            // An ad callback object sits in the scene beside the map; the navigation test expects
            // ad-related lines in the log.
            new GameObject("Ads").AddComponent<AdVedioCallBack>();
            // defaultDefaultView names the screen shown when the map starts, which is why
            // mainScreen is visible and first in shown after the tick.
            root.AddComponent<UIMap>().defaultDefaultView = "mainScreen";
            // One frame runs the map's start-up and shows the default screen before any test
            // navigates.
            EngineLoop.Tick();
            return nodes;
        }

        /// <summary>
        /// Each node's content lives in a separate child view that starts hidden; showing a screen
        /// activates that view, and Visible reads it back.
        /// </summary>
        static UINode Node(string name, Transform parent, Dictionary<string, UINode> nodes)
        {
            var go = Child(name, parent);
            var view = Child(name + "View", go.transform);
            view.SetActive(false);
            var node = go.AddComponent<UINode>();
            node.view = view;
            // Every screen enters the back history, so GoBack can return along the path taken.
            node.trackHistory = true;
            // Every screen but the root hides its parent when shown; mainScreen has no screen
            // above it to hide.
            node.hideParent = name != "mainScreen";
            nodes[name] = node;
            return node;
        }

        /// <summary>
        /// activeSelf reads the view's own flag, so a view counts as shown even when an object
        /// above it is inactive.
        /// </summary>
        static bool Visible(Dictionary<string, UINode> nodes, string name) { return nodes[name].view.activeSelf; }

        [Fact]
        public void ShowingScreensAndGoingBackReturnsToTheOneBefore()
        {
            var nodes = MenuMap();
            // The default screen is already up after MenuMap's tick.
            Assert.True(Visible(nodes, "mainScreen"));

            UIMap.Show("worldView");
            EngineLoop.Tick();
            UIMap.Show("crates");
            EngineLoop.Tick();
            Assert.True(Visible(nodes, "crates"));
            Assert.False(Visible(nodes, "worldView"));
            // Opening crates from worldView leaves the root hidden as well as worldView.
            Assert.False(Visible(nodes, "mainScreen"));
            Assert.Equal("crates", UIMap.instance.CurrentView);
            Assert.Contains(Log, l => l.Contains("showFullAd") && l.Contains("13"));

            UIMap.GoBack();
            EngineLoop.Tick();
            Assert.Equal("worldView", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "worldView"));
            Assert.False(Visible(nodes, "crates"));
            // The first of these two calls returns to mainScreen; the second has nothing further
            // back in the history.
            UIMap.GoBack();
            EngineLoop.Tick();
            UIMap.GoBack();
            EngineLoop.Tick();
            Assert.Equal("mainScreen", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "mainScreen"));
            // Trace: mainScreen at start, worldView and crates from Show, worldView and mainScreen
            // from the first two GoBack calls, and mainScreen once more from the third call at the
            // bottom of the history.
            Assert.Equal(new[] { "mainScreen", "worldView", "crates", "worldView", "mainScreen", "mainScreen" }, shown);
            Assert.Contains(Log, l => l.Contains("hiddenVideoIcon"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnUnknownScreenNameIsLoggedAndTheScreenStays()
        {
            var nodes = MenuMap();
            // "arsenal" is not a node name, since the screen is arsenalUI; UIMap is expected to
            // log an error naming it and keep the current screen.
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
            // The button sits inside mainScreen's view, which is activated by hand so the button's
            // object is active when the click message arrives.
            var button = Child("worldButton", nodes["mainScreen"].view.transform);
            nodes["mainScreen"].view.SetActive(true);
            var map = button.AddComponent<UIMapButton>();
            // viewName, the screen the button opens, is assigned by field name through Set.
            Set(map, "viewName", "worldView");

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal("worldView", UIMap.instance.CurrentView);

            // Once disabled, the click must do nothing: the map stays on pvp, which was opened
            // directly.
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
            // The manager works with the static history cleared in the constructor.
            var manager = new GameObject("BackButtonManager").AddComponent<BackButtonManager>();
            var back = new GameObject("BackButton");
            var map = back.AddComponent<UIMapButton>();
            // goBack makes this button step back through the history instead of opening a screen
            // called back; the manager reference links it to that history.
            Set(map, "viewName", "back");
            Set(map, "goBack", true);
            Set(map, "backButtonManager", manager);
            // With OnClickOnBackButton on the same object, the test expects Escape to act like
            // this button's click.
            back.AddComponent<OnClickOnBackButton>();
            EngineLoop.Tick();
            UIMap.Show("arsenalUI");
            // Each step here is followed by two frames, unlike the single frame used elsewhere,
            // before the next step or assertion.
            EngineLoop.Tick(2);
            UIMap.Show("packs");
            EngineLoop.Tick(2);

            // Escape from packs returns to arsenalUI, the screen opened before it, and hides packs
            // again.
            Input.SetKeyDown(KeyCode.Escape);
            EngineLoop.Tick(2);
            Assert.Equal("arsenalUI", UIMap.instance.CurrentView);
            Assert.True(Visible(nodes, "arsenalUI"));
            Assert.False(Visible(nodes, "packs"));
        }

        [Fact]
        public void TheHubMenuOpensAndItsButtonsCloseIt()
        {
            // The blocker exists before the hub opens; the test reads its active state to see the
            // hub open and close.
            var blocker = new GameObject("Blocker").AddComponent<PopupCanvasBlocker>();
            var hub = new GameObject("Hub");
            // The hub stays inactive while its buttons and widget are assigned, so the controller
            // starts with those references set.
            hub.SetActive(false);
            var animator = hub.AddComponent<Animator>();
            var controller = hub.AddComponent<MenuHubController>();
            var menuButton = Child("Menu", hub.transform).AddComponent<UIButtonDelegate>();
            var closeButton = Child("Close", hub.transform).AddComponent<UIButtonDelegate>();
            var widget = Child("Buttons", hub.transform).AddComponent<UIWidget>();
            // The buttons widget starts hidden; opening the hub shows it.
            widget.gameObject.SetActive(false);
            var buttons = new[] { Child("Arsenal", widget.transform).AddComponent<UIButtonDelegate>(), Child("Pvp", widget.transform).AddComponent<UIButtonDelegate>() };
            Set(controller, "menuButton", menuButton);
            Set(controller, "closeButton", closeButton);
            Set(controller, "buttonsWidget", widget);
            // buttons lists the entries inside the widget; clicking any of them is expected to
            // close the hub, shown here with the second, Pvp.
            Set(controller, "buttons", buttons);
            hub.SetActive(true);

            menuButton.SendMessage("OnClick");
            EngineLoop.Tick();
            // Opening sets the animator's Shown flag and shows both the widget and the blocker.
            Assert.True(animator.GetBool("Shown"));
            Assert.True(widget.gameObject.activeSelf);
            Assert.True(blocker.gameObject.activeSelf);

            buttons[1].SendMessage("OnClick");
            // Closing is read only after two frames, by which time the flag, the widget and the
            // blocker are all off.
            EngineLoop.Tick(2);
            Assert.False(animator.GetBool("Shown"));
            Assert.False(widget.gameObject.activeSelf);
            Assert.False(blocker.gameObject.activeSelf);

            menuButton.SendMessage("OnClick");
            EngineLoop.Tick();
            // The close event has the same effect as a hub button, without any click.
            Evt.Dispatch(MenuHubController.CLOSE_HUB_EVENT_NAME);
            EngineLoop.Tick(2);
            Assert.False(widget.gameObject.activeSelf);
        }

        // The popup loader with the confirmation popup already loaded, as the menu holds them.
        static ConfirmRejectMonit QuitPopup()
        {
            var loaderObject = new GameObject("PopupLoader");
            // The loader stays inactive until both cameras are assigned, so it starts with them.
            loaderObject.SetActive(false);
            var loader = loaderObject.AddComponent<PopupLoader>();
            loader.Camera2D = Child("Camera2D", loaderObject.transform).AddComponent<Camera>();
            loader.Camera3D = Child("Camera3D", loaderObject.transform).AddComponent<Camera>();
            loaderObject.SetActive(true);
            var popupObject = new GameObject("ConfirmRejectMonit");
            popupObject.SetActive(false);
            var popup = popupObject.AddComponent<ConfirmRejectMonit>();
            popup.confirmButton = Child("Confirm", popupObject.transform);
            popup.cancelButton = Child("Cancel", popupObject.transform);
            popupObject.SetActive(true);
            // The popup is stored under its type's full name, the text Type.ToString returns, so
            // the loader hands back this instance instead of loading one.
            loader.CurrentPopups.Add(typeof(ConfirmRejectMonit).ToString(), popup);
            return popup;
        }

        [Fact]
        public void QuitAsksConfirmationThenQuitsAfterTheSynchroResult()
        {
            var popup = QuitPopup();
            var quit = new GameObject("QuitButton").AddComponent<ApplicationQuit>();
            EngineLoop.Tick();

            quit.OnClick();
            EngineLoop.Tick();
            // The first click arms the popup with a confirm callback; the error log records that
            // no synchro result exists in the test.
            Assert.NotNull(popup.onConfirmClick);
            Assert.Contains(Errors, e => e.Contains("synchro result"));
            // Cancel leaves the application running.
            popup.cancelButton.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.False(EngineLoop.QuitRequested);

            quit.OnClick();
            EngineLoop.Tick();
            var confirm = popup.onConfirmClick;
            // The callback is cleared and quit clicked again; the test expects this click to
            // assign no new callback.
            popup.onConfirmClick = null;
            quit.OnClick();
            EngineLoop.Tick();
            Assert.Null(popup.onConfirmClick);
            Assert.False(EngineLoop.QuitRequested);

            // Restoring the kept callback and pressing Confirm requests the quit at once, without
            // another frame.
            popup.onConfirmClick = confirm;
            popup.confirmButton.SendMessage("OnClick");
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void ControlsSwitchBetweenGyroAndSwipeAndAreSaved()
        {
            // The camera behaviour is static; it is set to AndroidGyro for this test and put back
            // to NotSet on the last line so later tests start clean.
            CameraController._cameraBehavior = CameraBehavior.AndroidGyro;
            var settings = new GameObject("Settings");
            settings.SetActive(false);
            var switcher = settings.AddComponent<ControlsSwitcher>();
            switcher.gyroBtnOn = Child("gyroOn", settings.transform);
            switcher.gyroBtnOff = Child("gyroOff", settings.transform);
            switcher.swipeBtnOn = Child("swipeOn", settings.transform);
            switcher.swipeBtnOff = Child("swipeOff", settings.transform);
            switcher.sensivityGroup = Child("sensitivity", settings.transform);
            var group = switcher.sensivityGroup.AddComponent<UIWidget>();
            var groupCollider = switcher.sensivityGroup.AddComponent<BoxCollider>();
            settings.SetActive(true);
            EngineLoop.Tick();
            // With nothing saved, swipe is the active control: its On object and gyro's Off object
            // are shown.
            Assert.True(switcher.swipeBtnOn.activeSelf);
            Assert.True(switcher.gyroBtnOff.activeSelf);

            // Clicking gyro's Off object selects gyro, and the shown pair flips to gyro On and
            // swipe Off.
            switcher.gyroBtnOff.SendMessage("OnClick");
            Assert.Equal(ControlsType.GYRO, UserPreferences.currentControlsType);
            Assert.True(switcher.gyroBtnOn.activeSelf && switcher.swipeBtnOff.activeSelf);
            Assert.False(switcher.gyroBtnOff.activeSelf || switcher.swipeBtnOn.activeSelf);
            // Under gyro the sensitivity group fades to 0.1 alpha and its collider is switched
            // off, so it takes no clicks.
            Assert.Equal(0.1f, group.alpha);
            Assert.False(groupCollider.enabled);
            Assert.Contains("controls:GYRO", events);
            // The settings-change event reports the control change with user_change as its second
            // part.
            Assert.Contains("gameControls:user_change", events);

            switcher.swipeBtnOff.SendMessage("OnClick");
            Assert.Equal(ControlsType.SWIPE, UserPreferences.currentControlsType);
            Assert.True(switcher.swipeBtnOn.activeSelf);
            // Back on swipe, the group is fully opaque and clickable again.
            Assert.Equal(1f, group.alpha);
            Assert.True(groupCollider.enabled);
            CameraController._cameraBehavior = CameraBehavior.NotSet;
        }

        [Fact]
        public void WithoutAGyroTheToggleStaysOnSwipeControls()
        {
            // The camera behaviour is set to RequirementsNotMet for this test and reset to NotSet
            // at its end, since the field is static.
            CameraController._cameraBehavior = CameraBehavior.RequirementsNotMet;
            var go = new GameObject("ControlsToggle");
            go.SetActive(false);
            var toggle = go.AddComponent<Toggle>();
            toggle.iconOn = Child("gyroIconOn", go.transform);
            toggle.iconOff = Child("gyroIconOff", go.transform);
            var button = go.AddComponent<ControlsSwitchButton>();
            var gyroOnly = Child("gyroAim", go.transform);
            var swipeOnly = Child("swipeAim", go.transform);
            var gyroCollider = Child("gyroIcon", go.transform).AddComponent<BoxCollider>();
            button.gyroSpecificObjects.Add(gyroOnly);
            button.swipeSpecificObjects.Add(swipeOnly);
            button.disableOnGyroUnavailable.Add(gyroCollider);
            go.SetActive(true);
            // On activation the button shows the swipe-only objects, hides the gyro-only ones and
            // disables the colliders listed in disableOnGyroUnavailable.
            Assert.False(gyroOnly.activeSelf);
            Assert.True(swipeOnly.activeSelf);
            Assert.False(gyroCollider.enabled);

            // The click is still expected to select GYRO, swap the shown objects and turn the
            // toggle and its icon on, with no error logged.
            go.SendMessage("OnClick");
            Assert.Equal(ControlsType.GYRO, UserPreferences.currentControlsType);
            Assert.True(gyroOnly.activeSelf);
            Assert.False(swipeOnly.activeSelf);
            Assert.True(toggle.On);
            Assert.True(toggle.iconOn.activeSelf);
            Assert.Empty(Errors);
            CameraController._cameraBehavior = CameraBehavior.NotSet;
        }

        [Fact]
        public void SwipeSensitivityPresetsAndStepsAreSavedAndSent()
        {
            var settings = new GameObject("Sensitivity");
            settings.SetActive(false);
            var switcher = settings.AddComponent<SwipeSensivitySwitcher>();
            switcher.lowBtnOn = Child("lowOn", settings.transform);
            switcher.lowBtnOff = Child("lowOff", settings.transform);
            switcher.normalBtnOn = Child("normalOn", settings.transform);
            switcher.normalBtnOff = Child("normalOff", settings.transform);
            switcher.highBtnOn = Child("highOn", settings.transform);
            switcher.highBtnOff = Child("highOff", settings.transform);
            settings.SetActive(true);
            EngineLoop.Tick();
            // With no saved sensitivity, the low preset is the one shown as on.
            Assert.True(switcher.lowBtnOn.activeSelf);

            switcher.highBtnOff.SendMessage("OnClick");
            // The high preset stores 0.3.
            Assert.Equal(0.3f, UserPreferences.SwipeSensitivity);
            Assert.True(switcher.highBtnOn.activeSelf);
            Assert.False(switcher.lowBtnOn.activeSelf);
            // Exactly two events arrive, in this order: the sensitivity event with the new value,
            // then the settings event with user_change.
            Assert.Equal(new[] { "sensitivity:0.3", "sensitivity:user_change" }, events);

            // The stepper starts from the stored 0.3, adds changeValue on each click and shows the
            // result as a percentage.
            var stepper = new GameObject("More").AddComponent<ChangeSwipeSensitivity>();
            stepper.textToChange = Child("Percent", stepper.transform).AddComponent<UIText>();
            stepper.changeValue = 0.03f;
            EngineLoop.Tick();
            // Trace: 0.30 reads 80% and 0.33 reads 92%, so each 0.01 moves the display by 4
            // points, and 0.35 reads 100%.
            Assert.Equal("80%", stepper.textToChange.text);
            stepper.SendMessage("OnClick");
            Assert.Equal("92%", stepper.textToChange.text);
            stepper.SendMessage("OnClick");
            stepper.SendMessage("OnClick");
            Assert.Equal("100%", stepper.textToChange.text);
            // Two more steps would pass 0.39 if unchecked, but the value ends at 0.35 and 100%, so
            // the stepper stops there; the comparison is to 4 decimal places.
            Assert.Equal(0.35f, UserPreferences.SwipeSensitivity, 4);
        }

        [Fact]
        public void QualityIsSavedAndRestored()
        {
            // A fresh run has no stored quality.
            Assert.True(QualityController.QualityWasNeverSet());
            // Restoring with false and nothing stored yields HIGH and leaves the never-set state
            // as it was.
            QualityController.RestoreSavedQuality(false);
            Assert.Equal(QualityController.QualityLevel.HIGH, QualityController.GetQuality());
            Assert.True(QualityController.QualityWasNeverSet());

            QualityController.SetQuality(QualityController.QualityLevel.LOW, true);
            // The second argument decides whether the level is stored: LOW is stored, NORMAL is
            // applied without being stored, and the stored setting reads 1.
            QualityController.SetQuality(QualityController.QualityLevel.NORMAL, false);
            Assert.Equal(1, UserPreferences.QualitySetting);
            // Restoring brings back LOW, the last stored level, not the NORMAL applied after it.
            QualityController.RestoreSavedQuality(true);
            Assert.Equal(QualityController.QualityLevel.LOW, QualityController.GetQuality());
        }

        [Fact]
        public void LanguageButtonsSwitchTheLabelsText()
        {
            Localization.language = "English";
            // Application.systemLanguage is assigned here and put back to English at the end so
            // later tests start from it.
            Application.systemLanguage = SystemLanguage.Polish;
            // Creating the manager picks the system language, overriding the English set just
            // before.
            new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            Assert.Equal("Polish", Localization.language);
            var header = new GameObject("Header");
            header.AddComponent<UILabel>();
            header.AddComponent<UUIExtendedLocalize>().key = "quitHeader";
            var yes = new GameObject("Yes");
            // No key is set on this label, so its existing text serves as the key; the tick then
            // replaces it with the Polish word.
            yes.AddComponent<UILabel>().text = "confirmationConfirm";
            yes.AddComponent<UUIExtendedLocalize>();
            var german = new GameObject("German").AddComponent<SetLanguage>();
            german.language = "German";
            var klingon = new GameObject("Klingon").AddComponent<SetLanguage>();
            klingon.language = "Klingon";
            EngineLoop.Tick();
            Assert.Equal("Wyjście", header.GetComponent<UILabel>().text);
            Assert.Equal("TAK", yes.GetComponent<UILabel>().text);

            german.SendMessage("OnClick");
            Assert.Equal("Beenden", header.GetComponent<UILabel>().text);
            Assert.Equal("JA", yes.GetComponent<UILabel>().text);
            // An unknown language changes nothing: the labels keep the German text.
            klingon.SendMessage("OnClick");
            Assert.Equal("Beenden", header.GetComponent<UILabel>().text);
            // A key with no entry comes back unchanged.
            Assert.Equal("unknownKey", Localization.Get("unknownKey"));
            Application.systemLanguage = SystemLanguage.English;
        }

        [Fact]
        public void ASystemLanguageWithoutTextFallsBackToEnglish()
        {
            // Japanese has no texts here, so the manager falls back to English.
            Application.systemLanguage = SystemLanguage.Japanese;
            var manager = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            Assert.Equal("English", Localization.language);
            Assert.Equal("Quit", Localization.Get("quitHeader"));
            // SetFrench switches the language directly, and Get returns the French text straight
            // afterwards.
            manager.SetFrench();
            Assert.Equal("Quitter", Localization.Get("quitHeader"));
            Application.systemLanguage = SystemLanguage.English;
        }

        /// <summary>
        /// Reads the console's entries list by reflection and takes each entry's message field, in
        /// list order.
        /// </summary>
        static List<string> ConsoleLines(Console console)
        {
            var lines = new List<string>();
            foreach (object entry in Get<System.Collections.IList>(console, "entries"))
                lines.Add((string)entry.GetType().GetField("message").GetValue(entry));
            return lines;
        }

        [Fact]
        public void TheConsoleTogglesOnItsKeyAndListsTheLog()
        {
            var console = new GameObject("Console").AddComponent<Console>();
            // The same message logged twice yields one entry, so four logs give three lines.
            Debug.Log("[Net] connection lost");
            Debug.Log("[Net] connection lost");
            Debug.LogWarning("low memory");
            Debug.LogError("[Save] failed");
            Assert.Equal(new[] { "[Net] connection lost", "low memory", "[Save] failed" }, ConsoleLines(console));
            // Categories come from a bracketed prefix, in first-seen order; a message without one
            // goes to default.
            Assert.Equal(new[] { "Net", "default", "Save" }, Get<Dictionary<string, bool>>(console, "categoriesFilter").Keys);

            // The back-quote key toggles the console on key-down.
            Input.SetKeyDown(KeyCode.BackQuote);
            EngineLoop.Tick();
            Assert.True(Get<bool>(console, "show"));
            // OnGUI runs once while the console is shown; the final error count shows it adds no
            // error.
            console.SendMessage("OnGUI");
            // Releasing the key leaves the state alone; only the next key-down hides the console.
            Input.SetKeyUp(KeyCode.BackQuote);
            EngineLoop.Tick();
            Assert.True(Get<bool>(console, "show"));
            Input.SetKeyDown(KeyCode.BackQuote);
            EngineLoop.Tick();
            Assert.False(Get<bool>(console, "show"));

            // Once the console is destroyed and the frame has run, new log lines no longer reach
            // its list.
            Object.Destroy(console.gameObject);
            EngineLoop.Tick();
            Debug.Log("after the console");
            Assert.Equal(3, ConsoleLines(console).Count);
            // The single error expected is the "[Save] failed" line logged above.
            Assert.Single(Errors);
        }

        [Fact]
        public void TheCreditsComboTogglesDeveloperOptions()
        {
            var credits = new GameObject("Credits");
            var options = credits.AddComponent<DeveloperOptions>();
            options.galnoviaButton = Child("Galnovia", credits.transform).AddComponent<UIButtonDelegate>();
            options.diveButton = Child("Dive", credits.transform).AddComponent<UIButtonDelegate>();
            options.factoryButton = Child("Factory", credits.transform).AddComponent<UIButtonDelegate>();
            // A stored unlock is cleared when the options start.
            PlayerPrefs.SetInt("DeveloperOptionsUnlocked", 1);
            EngineLoop.Tick();
            Assert.Equal(0, PlayerPrefs.GetInt("DeveloperOptionsUnlocked"));

            // These ten presses leave developer options locked; the eleventh, galnoviaButton
            // again, completes the combination and unlocks them.
            var presses = new[] { options.galnoviaButton, options.galnoviaButton, options.diveButton, options.factoryButton,
                options.galnoviaButton, options.galnoviaButton, options.diveButton, options.diveButton, options.factoryButton, options.factoryButton };
            foreach (var press in presses)
                press.SendMessage("OnClick");
            Assert.Equal(0, PlayerPrefs.GetInt("DeveloperOptionsUnlocked"));
            options.galnoviaButton.SendMessage("OnClick");
            Assert.Equal(1, PlayerPrefs.GetInt("DeveloperOptionsUnlocked"));
        }

        [Fact]
        public void DeveloperActionsChangeThePlayersData()
        {
            var panel = new GameObject("DeveloperPanel");
            var logic = panel.AddComponent<MainMenuLogic>();
            // Wires a UIButton to the MainMenuLogic method whose name is given by action, which
            // also names the button's object.
            UIButton Button(string action)
            {
                var button = Child(action, panel.transform).AddComponent<UIButton>();
                button.onClick.Add(new EventDelegate(logic, action));
                return button;
            }
            var soft = Button("AddSoftCurrency");
            var hard = Button("AddHardCurrency");
            var fps = Button("FpsCounterToggle");
            var reset = Button("ResetMoney");

            soft.SendMessage("OnClick");
            soft.SendMessage("OnClick");
            hard.SendMessage("OnClick");
            fps.SendMessage("OnClick");
            // Two soft-currency presses reach 50000 and one hard-currency press reaches 100.
            Assert.Equal(50000f, UserPreferences.SoftCurrency);
            Assert.Equal(100f, UserPreferences.HardCurrency);
            Assert.True(DeveloperOptions.ShowFpsCounter);
            reset.SendMessage("OnClick");
            // ResetMoney zeroes both currencies, and a second FPS press turns the counter off
            // again.
            fps.SendMessage("OnClick");
            Assert.Equal(0f, UserPreferences.SoftCurrency);
            Assert.Equal(0f, UserPreferences.HardCurrency);
            Assert.False(DeveloperOptions.ShowFpsCounter);
        }

        [Fact]
        public void LeavingTheGameSchedulesRemindersAndComingBackCancelsThem()
        {
            // The scheduled notifications, keyed by id; the collection is static, so it is cleared
            // first.
            var device = Unity.Notifications.Android.AndroidNotificationCenter.Scheduled;
            device.Clear();
            Localization.language = "English";
            var manager = new GameObject("Notifications").AddComponent<NotificationsManager>();
            // Pausing before the tutorial is passed schedules nothing.
            manager.SendMessage("OnApplicationPause", true);
            Assert.Empty(device);

            Galnovia.PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            var retention = new List<string>();
            // The five retention texts in English; scheduled reminders are matched against them.
            for (int i = 0; i < 5; i++) retention.Add(Localization.Get("retentionNotification" + i));
            manager.SendMessage("OnApplicationPause", true);
            var first = new List<int>(device.Keys);
            // Seven reminders carry one of the five texts, so some texts repeat, and every
            // notification shares one title.
            Assert.Equal(7, new List<Unity.Notifications.Android.AndroidNotification>(device.Values).FindAll(n => retention.Contains(n.Text)).Count);
            Assert.All(device.Values, n => Assert.Equal("Major GUN", n.Title));

            // A second pause replaces the schedule: none of the earlier ids remain, and seven
            // reminders are scheduled again.
            manager.SendMessage("OnApplicationPause", true);
            Assert.DoesNotContain(device.Keys, first.Contains);
            Assert.Equal(7, new List<Unity.Notifications.Android.AndroidNotification>(device.Values).FindAll(n => retention.Contains(n.Text)).Count);
            // Resuming cancels every scheduled notification.
            manager.SendMessage("OnApplicationPause", false);
            Assert.Empty(device);
        }

        /// <summary>
        /// Builds one badge with a sprite for visibility, a counter label, its type, the child
        /// badges it sums and empty mirror arrays.
        /// </summary>
        static NotificationMarkerView Marker(NotificationType type, Transform parent, params NotificationMarkerView[] children)
        {
            var go = Child(type + "Badge", parent);
            var view = go.AddComponent<NotificationMarkerView>();
            go.AddComponent<UISprite>();
            Set(view, "counterLabel", Child("Count", go.transform).AddComponent<UILabel>());
            Set(view, "notificationType", type);
            Set(view, "children", children);
            Set(view, "mirrors", new MarkerMirror[0]);
            Set(view, "summedMirrors", new MarkerMirror[0]);
            return view;
        }

        [Fact]
        public void MenuBadgesFollowTheirConditions()
        {
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            var views = new List<NotificationMarkerView>();
            foreach (NotificationType type in System.Enum.GetValues(typeof(NotificationType)))
                if (type != NotificationType.All) views.Add(Marker(type, menu.transform));
            var specops = views.Find(v => v.NotificationType == NotificationType.NewSpecops);
            var leagues = views.Find(v => v.NotificationType == NotificationType.PvpLeagues);
            // The All badge has the spec-ops and leagues badges as its children.
            var hub = Marker(NotificationType.All, menu.transform, specops, leagues);
            views.Add(hub);
            // The controller receives every badge before the menu is activated.
            Set(menu.AddComponent<NotificationMarkersController>(), "notificationViews", views);
            menu.SetActive(true);
            // A second of frames settles the starting state: with no condition met, the badges are
            // hidden.
            EngineLoop.RunFor(1f);
            Assert.Equal(0f, specops.GetComponent<UISprite>().alpha);
            Assert.Equal(0f, hub.GetComponent<UISprite>().alpha);

            // The spec-ops event shows that badge at once and, through it, the All badge with a
            // count of 1.
            Evt<bool>.Dispatch("ChallengeMissionSetSlot.specOpNotificationLabelChange", true);
            Assert.Equal(1f, specops.GetComponent<UISprite>().alpha);
            Assert.Equal(1f, hub.GetComponent<UISprite>().alpha);
            Assert.Equal("1", Get<UILabel>(hub, "counterLabel").text);

            // The deactivation event for NewSpecops hides both again.
            Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.NewSpecops));
            Assert.Equal(0f, specops.GetComponent<UISprite>().alpha);
            Assert.Equal(0f, hub.GetComponent<UISprite>().alpha);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BatchStartsWithTheLiveKeysAndTheAnalyticsUser()
        {
            var go = new GameObject("Batch");
            go.SetActive(false);
            var plugin = go.AddComponent<Batch.BatchPlugin>();
            var init = go.AddComponent<BatchInitializer>();
            Set(init, "_GCMSenderID", "sender");
            Set(init, "_AndroidAPIDevKey", "android-dev");
            Set(init, "_AndroidAPILiveKey", "android-live");
            Set(init, "_IOSAPIDevKey", "ios-dev");
            Set(init, "_IOSAPILiveKey", "ios-live");
            Set(init, "_BatchPlugin", plugin);
            // The analytics SDK is started before the initializer runs, so a user id exists to
            // copy.
            DeltaDNA.DDNA.Instance.StartSDK("env", "collect", "engage");
            go.SetActive(true);
            EngineLoop.Tick();
            // Both platforms get the live keys, not the dev keys, and the sender id goes to the
            // push settings.
            Assert.Equal("android-live", plugin.Config.AndroidAPIKey);
            Assert.Equal("ios-live", plugin.Config.IOSAPIKey);
            Assert.Equal("sender", plugin.Push.GCMSenderID);
            Assert.NotNull(plugin.DefaultUserProfile.CustomUserID);
            Assert.Equal(DeltaDNA.DDNA.Instance.UserID, plugin.DefaultUserProfile.CustomUserID);
        }

        // A menu sprite's fade runs to its end and reports it, so it can be played again.
        [Fact]
        public void ASpriteFadeEndsAndReportsIt()
        {
            var go = new GameObject("sprite");
            go.AddComponent<UISprite>();
            // UISpriteFade is looked up by name in the assembly that holds UIAnimation, added as a
            // component and used through its base type.
            var fade = (Galnovia.AnimEngine.UIAnimation)go.AddComponent(typeof(Galnovia.AnimEngine.UIAnimation).Assembly.GetType("Galnovia.AnimEngine.UISpriteFade"));
            int finished = 0;
            fade.OnFinished = () => finished++;

            fade.Play();
            // Five seconds of frames cover the fade, which finishes once and then reports that it
            // is no longer playing.
            EngineLoop.RunFor(5f);
            Assert.Equal(1, finished);
            Assert.False(fade.IsPlaying());
        }
    }
}

/*
 * Builds a whole mission and checks both of its endings: the main task completed and the player
 * killed. BuildMission keeps the splash scene's managers, points the asset source at a hand-built
 * success-popup prefab, swaps the second mission's main task for an event-counted one and loads it
 * through ChallengeBalance. It then builds the player, the UI and PlayerManager under an inactive
 * scene root and activates that root last. The mission, PlayerHealth and UIManager are kept in
 * fields for the tests to drive and read, and Dispose clears the asset source and destroys every
 * root object left, so nothing carries over to the next test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galnovia;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Gun.Tests
{
    /// Job 4, the mission's end: the lasting managers of the first scene, the mission loaded through ChallengeBalance with
    /// an event-counted main task, the mission scene's player, UI and PlayerManager; the success popup comes from the popup bundle.
    public class MissionEndTests : GameTest
    {
        /// <summary>
        /// Set by BuildMission, which each test calls first.
        /// </summary>
        ChallengeMission mission;
        PlayerHealth health;
        UIManager ui;

        public override void Dispose()
        {
            AssetBundles.AssetBundleManager.AssetSource = null;
            // EngineLoop's private static list of live objects; only roots are destroyed, since
            // their children go with them.
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // A copy is iterated so the destroys cannot alter the sequence being enumerated, and
            // the tick carries them out.
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }

        /// The scene's references: each empty serialized field holding an object or an engine/NGUI component gets a child of its own.
        internal static void Fill(Component c)
        {
            // Only null fields that are public or marked SerializeField are filled, and only if
            // the type is concrete, comes from the engine's own assembly and is GameObject or a
            // Component; other fields stay null.
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && !f.FieldType.IsAbstract && f.FieldType.Assembly == typeof(GameObject).Assembly
                    && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
                {
                    var go = new GameObject(f.Name);
                    go.transform.SetParent(c.transform, false);
                    // A GameObject field gets the new child itself; a component field gets that
                    // component, added to the child.
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(f.FieldType));
                }
        }

        void BuildMission()
        {
            // Clears the static mInstance field by reflection so the scene build finds no instance
            // left from an earlier test.
            typeof(Adunion4Unity).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            Scenes.Build("MiniSplashScene");
            // Only the splash controller is removed; the managers built with the scene stay.
            Object.Destroy(Object.FindObjectOfType<MiniSplashSceneController>().gameObject);
            EngineLoop.Tick();
            var bundle = new GameObject("popup-bundle");
            bundle.SetActive(false);
            // Only the success-popup name resolves, and every other request gets null; the
            // prefab's parent, bundle, stays inactive.
            AssetBundles.AssetBundleManager.AssetSource = name => name == "MissionSuccessPopup-Prefab" ? SuccessPrefab(bundle) : null;
            ChallengeMissionSet set = PersistentAssets.instance.allWorldsMissions.missionSets[0];
            // The second mission of the first set; the failure test expects its name label to end
            // in 2.
            mission = set.missions[1];
            var task = ScriptableObject.CreateInstance<TaskCollectEvent>();
            task.eventName = "TargetReached";
            task.increaseAmount = 2;
            // The main task is replaced with one counting TargetReached events; the first test
            // shows the second event completes it.
            task.finishImmediately = task.challengeTask = true;
            mission.missionScene.mainTask = task;
            // Loaded after the task swap, so the challenge uses the new task.
            ChallengeBalance.instance.LoadChallenge(mission, set);

            new GameObject("ScoreManager").AddComponent<ScoreManager>();
            var scene = new GameObject("Scene");
            scene.SetActive(false);
            PlayerWeapon weapon = MissionSceneTest.MakePlayer(scene, "ak-47", "m1911"); // the models of the weapons he starts with
            health = weapon.GetComponent<PlayerHealth>();
            health.playerSoundSet = ScriptableObject.CreateInstance<PlayerSoundSet>();
            Scenes.Set(health.playerSoundSet, "death", new[] { ScriptableObject.CreateInstance<SoundAsset>() });
            var uiRoot = new GameObject("UI");
            uiRoot.SetActive(false);
            ui = uiRoot.AddComponent<UIManager>();
            ui.hud = Child<UIPanel>(uiRoot, "HUD").gameObject;
            ui.revivePanel = Child<UIPanel>(uiRoot, "RevivePanel").gameObject;
            ui.killedReason = Child<UILabel>(ui.revivePanel, "Killed").gameObject;
            ui.missionFailedReason = Child<UILabel>(ui.revivePanel, "TaskFailed").gameObject;
            MissionFailedScreen failed = Child<MissionFailedScreen>(ui.revivePanel, "MissionFailedScreen");
            failed.missionNameLabel = Child<UILabel>(failed.gameObject, "MissionName");
            // The revive panel is hidden before the UI starts; the killed test expects it to
            // appear only after death.
            ui.revivePanel.SetActive(false);
            uiRoot.SetActive(true);
            PlayerManager manager = scene.transform.Find("PlayerManager").GetComponent<PlayerManager>();
            AmbientSoundManager sounds = manager.gameObject.AddComponent<AmbientSoundManager>();
            // Each end-sound list holds one clip, Fill supplies the remaining engine references,
            // and the component is disabled so it gets no updates.
            sounds.missionComplete = new List<AudioClip> { new AudioClip() };
            sounds.missionFailed = new List<AudioClip> { new AudioClip() };
            Fill(sounds);
            sounds.enabled = false;
            manager.cameraController = weapon.GetComponent<CameraController>();
            Scenes.Set(manager, "ambientSoundManager", sounds);
            // Activating the scene last starts every component with the wiring above in place.
            scene.SetActive(true);
            EngineLoop.Tick();
        }

        internal static GameObject SuccessPrefab(GameObject bundle)
        {
            var prefab = new GameObject("MissionSuccessPopup-Prefab");
            // The prefab is activated itself below, but it stays inactive in the hierarchy while
            // its parent, the bundle, is inactive.
            prefab.SetActive(false);
            prefab.transform.SetParent(bundle.transform, false);
            prefab.AddComponent<Animator>();
            var p = prefab.AddComponent<MissionSuccessPopup>();
            foreach (string f in new[] { "nextButton", "retryButton", "doubleRewardButton" }) Scenes.Set(p, f, Child<UIButtonDelegate>(prefab, f));
            // Each stat label sits inside a row widget of its own, for example headshotsRow
            // holding headshots.
            foreach (string f in new[] { "headshots", "health", "completion" }) Scenes.Set(p, f, Child<UILabel>(Child<UIWidget>(prefab, f + "Row").gameObject, f));
            var view = Child<MissionSuccessExperienceView>(prefab, "Experience");
            var bar = Child<UIProgressBar>(view.gameObject, "Bar");
            bar.foregroundWidget = Child<UISprite>(bar.gameObject, "Fill");
            Scenes.Set(view, "_ProgressBar", bar);
            // Fill runs after the fields set by hand, so it only supplies what is still null.
            Fill(view);
            Scenes.Set(p, "experienceView", view);
            Fill(p);
            prefab.SetActive(true);
            return prefab;
        }

        // Job 4: the main task's second event completes it: ChallengeBalance's check calls PlayerManager's finish, and after
        // the victory delay the success popup comes from the bundle, the mission's stars are counted and the HUD hidden.
        [Fact]
        public void MainTaskDone_ShowsTheSuccessPopup_AndFinishesTheMission()
        {
            BuildMission();
            Evt.Dispatch("TargetReached");
            // Two seconds pass after the first event without a popup, as the task needs a second
            // event.
            EngineLoop.RunFor(2f);
            Assert.Null(Object.FindObjectOfType<MissionSuccessPopup>());

            Evt.Dispatch("TargetReached");
            // The second event completes the task, and within two seconds the popup is created.
            EngineLoop.RunFor(2f);
            MissionSuccessPopup popup = Object.FindObjectOfType<MissionSuccessPopup>();
            Assert.NotNull(popup);
            Assert.True(mission.HasStarComplete && mission.HasStarHealth);
            Assert.False(ui.hud.activeSelf);
            Assert.False(ui.revivePanel.activeSelf);
            // The player's stats ask the platform's sign-in, which nobody has made.
            Assert.Equal(new[] { "defaultTag: GPG Player Stats error nr: SignInRequired" }, Errors.Select(e => e.Split('\n')[0]));
        }

        // Job 4: a hit of no damage is ignored; a lethal hit kills the player: the revive panel shows the killed reason and
        // the failure screen the mission's name; no success popup.
        [Fact]
        public void PlayerKilled_ShowsTheFailureScreen()
        {
            BuildMission();
            // Zero damage is not lethal: TakeDamage returns false and the panel stays hidden.
            Assert.False(health.TakeDamage(0f, Vector3.zero));
            Assert.False(ui.revivePanel.activeSelf);

            // The huge hit returns true, and after two seconds health is exactly 0 rather than
            // negative.
            Assert.True(health.TakeDamage(100000f, Vector3.zero));
            EngineLoop.RunFor(2f);
            Assert.Equal(0f, health.Health);
            Assert.True(ui.revivePanel.activeSelf);
            Assert.True(ui.killedReason.activeSelf);
            // Only the killed reason shows, not the task-failed one.
            Assert.False(ui.missionFailedReason.activeSelf);
            Assert.EndsWith(" / LEVELNAMEPRIMARY 2", Object.FindObjectOfType<MissionFailedScreen>().missionNameLabel.text);
            Assert.Null(Object.FindObjectOfType<MissionSuccessPopup>());
            // The failure message lists any errors logged.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

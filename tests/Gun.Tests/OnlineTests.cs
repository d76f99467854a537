using System;
using System.Collections.Generic;
using System.Reflection;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Scene helpers for the online jobs: a component made as a scene holds it, its object references filled.
    public abstract class OnlineTest : GameTest
    {
        protected const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        protected static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException(field);
        }

        protected static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new ArgumentException(field);
        }

        /// Makes T on an inactive object, gives each serialized GameObject/component field an object of its own
        /// (nested ones too, to the given depth), then activates it, as a loaded scene would.
        protected static T Make<T>(int depth = 1) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            Wire(c, depth);
            go.SetActive(true);
            return c;
        }

        static void Wire(Component c, int depth)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                    if (f.FieldType == typeof(GameObject))
                        f.SetValue(c, new GameObject(f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform))
                    {
                        var child = new GameObject(f.Name);
                        child.SetActive(false);
                        if (f.FieldType == typeof(AlphaIntro)) child.AddComponent<UIWidget>(); // the panel it fades
                        var part = child.AddComponent(f.FieldType);
                        if (depth > 0) Wire(part, depth - 1);
                        f.SetValue(c, part);
                        child.SetActive(true);
                    }
                }
            }
        }

        protected static void Click(Component button)
        {
            button.gameObject.SendMessage("OnClick");
        }
    }

    public class ShootingRangeTests : OnlineTest
    {
        ShootingRangeMissionBehaviour MakeRange(out ShootingRangeScore score)
        {
            score = Make<ShootingRangeScore>();
            var go = new GameObject("range");
            go.SetActive(false);
            var range = go.AddComponent<ShootingRangeMissionBehaviour>();
            range.startEvent = "Range.start";
            range.type = ShootingRangeMissionBehaviour.Type.highScore;
            range.countdownDuration = 30f;
            Set(range, "_AllWaves", new ShootingRangeWave[0]);
            new GameObject("targets").transform.parent = go.transform;
            go.SetActive(true);
            return range;
        }

        static void MakeDecalPool()
        {
            var go = new GameObject("decals");
            go.SetActive(false);
            go.AddComponent<DynamicDecalPool>()._DecalPrefab = new GameObject("decal");
            go.SetActive(true);
        }

        static AnimatedTargetBoard MakeBoard(float points, out Collider hitZone)
        {
            var go = new GameObject("board");
            go.SetActive(false);
            var board = go.AddComponent<AnimatedTargetBoard>();
            board.animator = go.AddComponent<Animator>();
            board.showOnStart = true;
            hitZone = go.AddComponent<BoxCollider>();
            board.colliders = new List<AnimatedTargetBoard.TargetBoardCollider> { new AnimatedTargetBoard.TargetBoardCollider { collider = hitZone, score = points } };
            go.SetActive(true);
            return board;
        }

        [Fact]
        public void Run_TargetsHitAfterTheCountdownAddUpInTheScore()
        {
            var range = MakeRange(out var score);
            MakeDecalPool();
            Assert.False(range.transform.GetChild(0).gameObject.activeSelf);

            Evt.Dispatch("Range.start");
            Assert.True(range.transform.GetChild(0).gameObject.activeSelf);
            Evt.Dispatch("HUDCountdown.COUNTDOWN_FINISHED");

            var ten = MakeBoard(10f, out var tenZone);
            var twentyFive = MakeBoard(25f, out var twentyFiveZone);
            EngineLoop.Tick();
            ten.MakeHit(1f, new Ray(), tenZone, Vector3.zero, "player");
            twentyFive.MakeHit(1f, new Ray(), twentyFiveZone, Vector3.zero, "player");
            ten.MakeHit(1f, new Ray(), tenZone, Vector3.zero, "player"); // a board already down scores nothing

            Assert.Equal(35f, score.Score);
            Assert.Equal("35", score.scoreLabel.text);
            Assert.Equal(2, range.RecordedHits.Count);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        PlayShootingRangeScreen MakeScreen()
        {
            UserPreferences.ShootingRangeMaxTries = 3;
            UserPreferences.ShootingRangeMoreTriesPrice = 20;
            UserPreferences.ShootingRangeTriesLeftDaily = 0;
            return Make<PlayShootingRangeScreen>();
        }

        [Fact]
        public void BuyMoreTries_SpendsHardCurrencyAndRefillsTheDailyTries()
        {
            UserPreferences.HardCurrency = 50;
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.buyMoreTriesButton);

            Assert.Equal(30, UserPreferences.HardCurrency);
            Assert.Equal(3, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.Equal("3 / 3", screen.triesLabel.text);
            Assert.Equal("20", screen.moreTriesPriceLabel.text);

            Click(screen.buyMoreTriesButton); // tries left: the button sells nothing
            Assert.Equal(30, UserPreferences.HardCurrency);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void BuyMoreTries_WithoutEnoughHardCurrency_ChangesNothing()
        {
            UserPreferences.HardCurrency = 19;
            new GameObject("popups").AddComponent<PopupLoader>();
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.buyMoreTriesButton);
            EngineLoop.Tick(3);

            Assert.Equal(19, UserPreferences.HardCurrency);
            Assert.Equal(0, UserPreferences.ShootingRangeTriesLeftDaily);
        }

        [Fact]
        public void Play_WithNoTriesLeft_StartsNothing()
        {
            var screen = MakeScreen();
            EngineLoop.Tick();

            Click(screen.playButton);
            EngineLoop.Tick(3);

            Assert.Equal(0, UserPreferences.ShootingRangeTriesLeftDaily);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

/*
 * Drives the game's shop and arsenal code against scenes put together by hand. ShopTest holds the
 * building blocks: Make creates each component on an inactive object, fills its empty serialized
 * widget fields with named child objects, runs the caller's setup and only then activates it,
 * while Item, Weapon and Equipment build the gear catalogue and Popups places the confirmation
 * popup where AssetSource finds it. The test classes click buttons or call the UI's handlers, step
 * time with EngineLoop.Tick and RunFor, and check UserPreferences, PersistentDataAccessors, labels
 * and recorded events. A purchase that asks for confirmation completes only after Confirm.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Galnovia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Gun.Tests
{
    /// The scene's part for the arsenal and shop jobs: the gear catalogue (assets), the equipment manager, the popup
    /// loader and the popups in its bundle, UI objects with their fields; the listeners a test adds come off at its end.
    public abstract class ShopTest : GameTest
    {
        /// <summary>
        /// Undo actions for every listener added through On or Record, run by Dispose so no handler
        /// outlives its test.
        /// </summary>
        readonly List<Action> unregister = new List<Action>();
        /// Prefabs in the asset bundles by asset name, under an inactive root as assets outside the scene.
        readonly Transform bundle;

        /// <summary>
        /// The fields reset here are static, so a value left by an earlier test, such as a boost
        /// use price raised by three uses, would otherwise carry into this one.
        /// </summary>
        protected ShopTest()
        {
            // As at a run's start: no server time known yet, the in-mission boost price and cooldown at their start.
            DailyChallengeController.serverTimestamp = 0;
            PowerupButton.boostUsePrice = PowerupButton.boostStaringPrice;
            PowerupButton.boostCooldownLeft = 0;
            // Objects under this root stay inactive in the hierarchy, so a prefab kept here
            // doesn't start up where it is stored.
            var root = new GameObject("Bundles");
            root.SetActive(false);
            bundle = root.transform;
            // Looks up a direct child of the root by its exact name; for a missing name Find gives
            // null and the ?. passes that null on instead of throwing.
            AssetBundles.AssetBundleManager.AssetSource = name => bundle.Find(name)?.gameObject;
        }

        /// <summary>
        /// Listeners come off first; the asset source is then cleared so its lambda no longer
        /// reaches this test's bundle root.
        /// </summary>
        public override void Dispose()
        {
            foreach (Action u in unregister) u();
            AssetBundles.AssetBundleManager.AssetSource = null;
            base.Dispose();
        }

        /// A prefab in the bundles: T with its fields, as the built bundle holds it.
        protected T BundlePrefab<T>(Action<T> setup = null) where T : Component
        {
            // The name is built from Type.ToString(), the full name with namespace, so the prefab
            // is found only under that exact string plus "-Prefab".
            return Make(typeof(T) + "-Prefab", setup, bundle);
        }

        /// <summary>
        /// Each overload registers with the matching Evt class and queues that same delegate
        /// instance for Unregister, since removal needs the handler that was added.
        /// </summary>
        protected void On(string evt, EvtDelegate h) { Evt.Register(evt, h); unregister.Add(() => Evt.Unregister(evt, h)); }
        protected void On<T>(string evt, EvtDelegate<T> h) { Evt<T>.Register(evt, h); unregister.Add(() => Evt<T>.Unregister(evt, h)); }
        protected void On<T1, T2>(string evt, EvtDelegate<T1, T2> h) { Evt<T1, T2>.Register(evt, h); unregister.Add(() => Evt<T1, T2>.Unregister(evt, h)); }
        protected void On<T1, T2, T3, T4>(string evt, EvtDelegate<T1, T2, T3, T4> h) { Evt<T1, T2, T3, T4>.Register(evt, h); unregister.Add(() => Evt<T1, T2, T3, T4>.Unregister(evt, h)); }

        /// <summary>
        /// The returned list fills as events arrive, so a test reads it after acting: recording
        /// SpendHardCurrency with n.ToString() around a 50-eagle purchase leaves it holding "50".
        /// </summary>
        protected List<string> Record<T>(string evt, Func<T, string> show)
        {
            var seen = new List<string>();
            On<T>(evt, v => seen.Add(show(v)));
            return seen;
        }

        /// <summary>
        /// Field types that Make fills with a new child carrying that component; GameObject and
        /// UIText fields are handled separately in Make, and a field of any other type stays null
        /// unless setup sets it.
        /// </summary>
        protected static readonly Type[] Widgets =
        {
            typeof(UILabel), typeof(UISprite), typeof(UIButtonDelegate), typeof(UnityEngine.UI.Text),
            typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(Animator)
        };

        /// A component on an object of its own, its empty widget fields (GameObjects, labels, buttons) given child
        /// objects, as the scene would hold them, its arrays empty as Unity loads them; setup runs before Awake.
        protected static T Make<T>(string name, Action<T> setup = null, Transform parent = null, bool active = true) where T : Component
        {
            // Created inactive so AddComponent doesn't start the component before its fields are
            // filled; activation waits until after setup.
            var go = new GameObject(name);
            go.SetActive(false);
            // worldPositionStays false keeps the new object's local position, rotation and scale
            // at their defaults under the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            T c = go.AddComponent<T>();
            // Each class from T upward is read once (DeclaredOnly), stopping before MonoBehaviour
            // so the engine's base fields are never touched; for a T outside MonoBehaviour the
            // loop ends when BaseType gives null.
            for (Type t = typeof(T); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public or [SerializeField] fields are filled, the same fields Unity
                    // serializes; other private fields keep whatever the component set.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // A null array becomes an empty one of its element type, such as new
                    // GameObject[0]; this comes before the checks below because an array field
                    // always stops at the type check.
                    if (f.FieldType.IsArray && f.GetValue(c) == null) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    // A reference already set, for example by a field initializer, is kept; the
                    // comparison uses UnityEngine.Object's operator, so a destroyed object counts
                    // as empty and is replaced.
                    if (f.GetValue(c) is Object o && o != null) continue;
                    if (f.FieldType != typeof(GameObject) && f.FieldType != typeof(UIText) && Array.IndexOf(Widgets, f.FieldType) < 0) continue;
                    // The child takes the field's name, so an empty priceLabel field gets a child
                    // called priceLabel holding the new component.
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(go.transform, false);
                    if (f.FieldType == typeof(GameObject)) { f.SetValue(c, child); continue; }
                    // A UIText field's child gets a UILabel first; the UIText component itself is
                    // then added and assigned on the next line.
                    if (f.FieldType == typeof(UIText)) child.AddComponent<UILabel>();
                    f.SetValue(c, child.AddComponent(f.FieldType));
                }
            }
            // setup sees the filled fields and can replace them or add parts to them before the
            // object starts.
            setup?.Invoke(c);
            // With active false, as for the arsenal's DeliveryElement, the object is left inactive
            // and its start-up waits until something enables it.
            go.SetActive(active);
            return c;
        }

        /// A weapon preview (icon and glow textures, 3D model place).
        protected static GearPreview Preview()
        {
            return Make<GearPreview>("GearPreview", p =>
            {
                // One "2D" child with two UITexture components, assigned to _Preview2D_GO before
                // the preview starts.
                var icons = Path(p.transform, "2D", typeof(UITexture), typeof(UITexture));
                Set(p, "_Preview2D_GO", icons);
            });
        }

        /// <summary>
        /// Reuses children that already exist and creates the missing ones, adding components only
        /// to the last object; two calls sharing a prefix, as Stripe's "Child/Show_state/..." paths
        /// do, share those objects, and repeating a path with components adds them twice.
        /// </summary>
        protected static GameObject Path(Transform root, string path, params Type[] components)
        {
            Transform at = root;
            foreach (string name in path.Split('/'))
            {
                // Find with a plain name searches only the direct children of the current object.
                Transform next = at.Find(name);
                if (next == null)
                {
                    next = new GameObject(name).transform;
                    next.SetParent(at, false);
                }
                at = next;
            }
            foreach (Type c in components) at.gameObject.AddComponent(c);
            return at.gameObject;
        }

        /// <summary>
        /// SendMessage calls OnClick on every component of the object that defines it.
        /// </summary>
        protected static void Click(GameObject button) { button.SendMessage("OnClick"); }

        /// <summary>
        /// soft false means the price is in hard currency (eagles):
        /// Item&lt;MedikitItem&gt;(MEDKIT_KEY, 2) costs 2 eagles, the "2" the boost shop shows.
        /// </summary>
        protected static T Item<T>(string key, int price, bool soft = false) where T : GearItem
        {
            T item = ScriptableObject.CreateInstance<T>();
            item.itemKey = item.gearName = item.name = key;
            Set(item, "price", price);
            Set(item, "currencyTypeIsSoft", soft);
            return item;
        }

        /// A weapon with three levels of each stat; the upgrades cost 100 and 200 coins.
        protected static WeaponItem Weapon(string key, int price, bool soft)
        {
            WeaponItem weapon = Item<WeaponItem>(key, price, soft);
            WeaponSkin skin = ScriptableObject.CreateInstance<WeaponSkin>();
            // One standard skin keyed key + "_standard"; a test that needs more skins replaces
            // availableSkins.
            skin.uniqueKey = key + "_standard";
            weapon.availableSkins = new[] { skin };
            weapon.recoilParameters = new RecoilParameters();
            foreach (string stat in new[] { "upgradesAccuracy", "upgradesFireRate", "upgradesClipCapacity", "upgradesCooldown" })
            {
                // Each stat gets its own three fresh upgrades.
                var levels = new GearItemUpgrade[3];
                for (int i = 0; i < levels.Length; i++)
                {
                    levels[i] = ScriptableObject.CreateInstance<GearItemUpgrade>();
                    // Level i costs 100 × i: 0, 100, 200, with values 10, 11, 12 and power 0, 5,
                    // 10; level 0 is the starting one, so the arsenal offers 100, then 200, then
                    // shows "MAX".
                    levels[i].Price = 100 * i;
                    levels[i].theValue = 10 + i;
                    levels[i].powerIncrease = 5 * i;
                }
                Set(weapon, stat, levels);
            }
            return weapon;
        }

        protected static EquipmentManager Equipment(params GearItem[] items)
        {
            // The catalogue holds the items in the order given.
            var collection = ScriptableObject.CreateInstance<GearItemCollection>();
            collection.items.AddRange(items);
            new GameObject("UIMap").AddComponent<UIMap>();
            // allGearsCollection is set in setup, before EquipmentManager starts.
            return Make<EquipmentManager>("EquipmentManager", m => Set(m, "allGearsCollection", collection));
        }

        /// The popup loader, the confirmation popup in its bundle.
        protected void Popups()
        {
            Make<PopupLoader>("PopupLoader", l =>
            {
                // Both cameras are given before the loader starts.
                l.Camera2D = new GameObject("Camera2D").AddComponent<Camera>();
                l.Camera3D = new GameObject("Camera3D").AddComponent<Camera>();
            });
            BundlePrefab<ConfirmationPopup>(p =>
            {
                // confirmButton and cancelButton are GameObjects that Make has filled by now, so
                // each can take a UISprite here.
                p.confirmButton.AddComponent<UISprite>();
                p.cancelButton.AddComponent<UISprite>();
            });
        }

        /// The player taps the confirmation popup's confirm button; its blink plays, then the purchase runs.
        protected static void Confirm()
        {
            // One tick lets the loader open the popup the click asked for.
            EngineLoop.Tick();
            // Popups are keyed by the type's full name; when no confirmation popup is open,
            // nothing is clicked, so calling Confirm after a refused purchase changes nothing.
            if (!PopupLoader.Instance.CurrentPopups.TryGetValue(typeof(ConfirmationPopup).ToString(), out AbstractPopup popup)) return;
            Click(((ConfirmationPopup)popup).confirmButton);
            EngineLoop.RunFor(0.5f);
        }
    }

    public class CurrencyTests : ShopTest
    {
        [Fact]
        public void EarningAndSpendingSendEventsSaveAndFillThePiggyBank()
        {
            var earnedSoft = Record<int>("EarnSoftCurrency", n => "+" + n);
            var spentSoft = Record<int>("SpendSoftCurrency", n => "-" + n);
            var hard = new List<int>();
            On<int>("EarnHardCurrency", n => hard.Add(n));
            On<int>("SpendHardCurrency", n => hard.Add(-n));

            // Each compound assignment is one get and one set, and the events carry the
            // difference: += 300 raises EarnSoftCurrency with 300, -= 120 raises SpendSoftCurrency
            // with 120.
            UserPreferences.SoftCurrency += 300;
            UserPreferences.SoftCurrency -= 120;
            UserPreferences.HardCurrency += 7;
            UserPreferences.HardCurrency -= 2;

            Assert.Equal(new[] { "+300" }, earnedSoft);
            Assert.Equal(new[] { "-120" }, spentSoft);
            Assert.Equal(new[] { 7, -2 }, hard);
            // Currencies read back as floats: 300 − 120 = 180 and 7 − 2 = 5.
            Assert.Equal((180f, 5f), (UserPreferences.SoftCurrency, UserPreferences.HardCurrency));
            // Lifetime totals count only what was earned, so the spends leave them at 300 and 7.
            Assert.Equal((300, 7), (UserPreferences.LifetimeSoftCurrency, UserPreferences.LifetimeHardCurrency));
            Assert.Equal((300, 7), (PiggyBank.SoftCurrencyGathered, PiggyBank.HardCurrencyGathered));

            // The values read back unchanged after the reload, so the setters wrote them to
            // PlayerPrefs.
            PlayerPrefs.Reload();
            Assert.Equal((180f, 5f), (UserPreferences.SoftCurrency, UserPreferences.HardCurrency));
        }

        [Fact]
        public void ThePiggyBankKeepsItsShareOfGainsUpToItsCaps()
        {
            UserPreferences.CoinsPercentage = 0.5f;
            UserPreferences.MaxEaglesPiggyBank = 10;
            UserPreferences.MaxBoostsPiggyBank = 3;

            // With CoinsPercentage 0.5 the piggy bank gathers 301 × 0.5 = 150.5, counted as 150.
            UserPreferences.SoftCurrency += 301;
            // 8 + 8 = 16 eagles earned, but the piggy bank stops at its cap of 10.
            UserPreferences.HardCurrency += 8;
            UserPreferences.HardCurrency += 8;
            // Grenades go 2, 1, 3; the piggy bank's count comes to 3, its boost cap.
            UserPreferences.Grenades += 2;
            UserPreferences.Grenades -= 1;
            UserPreferences.Grenades += 2;

            Assert.Equal((150, 10, 3), (PiggyBank.SoftCurrencyGathered, PiggyBank.HardCurrencyGathered, PiggyBank.GrenadesGathered));
            // The piggy bank only counts: the wallet keeps all 301 coins, 16 eagles and 3
            // grenades.
            Assert.Equal((301f, 16f, 3), (UserPreferences.SoftCurrency, UserPreferences.HardCurrency, UserPreferences.Grenades));
        }
    }

    public class BoostTests : ShopTest
    {
        [Fact]
        public void TheBoostShopSellsMedkitsForHardCurrencyUpToTheMaximum()
        {
            MedikitItem medkit = Item<MedikitItem>(UserPreferences.MEDKIT_KEY, 2);
            Equipment(medkit, Item<SpotterItem>(UserPreferences.SPOTTER_KEY, 2));
            Popups();
            var bought = Record<GearItem>("itemHasBeenPurchased", i => i.itemKey);
            UserPreferences.HardCurrency = 5;
            // maxQuantity is set in setup, before the shop starts, and a tick then fills its
            // labels.
            BoostItem shop = Make<BoostItem>("MedkitShop", b => { b.itemType = medkit; b.maxQuantity = 2; });
            EngineLoop.Tick();
            Assert.Equal(("2", "0"), (shop.priceLabel.text, shop.currentQuantity.text));

            // Each confirmed buy costs 2 eagles: 5 → 3 → 1.
            Click(shop.buyButton.gameObject);
            Confirm();
            Click(shop.buyButton.gameObject);
            Confirm();

            Assert.Equal(new[] { "medkit", "medkit" }, bought);
            Assert.Equal((2, 1f, "2"), (UserPreferences.Medkits, UserPreferences.HardCurrency, shop.currentQuantity.text));
            // With 2 medkits, the shop's maxQuantity, the buy button is hidden.
            Assert.False(shop.buyButton.gameObject.activeSelf);
        }

        [Fact]
        public void BoostsUsedInAMissionRaiseTheirUsePriceButNotTheShopsPrice()
        {
            SpotterItem spotter = Item<SpotterItem>(UserPreferences.SPOTTER_KEY, 2);
            MedikitItem medkit = Item<MedikitItem>(UserPreferences.MEDKIT_KEY, 2);
            Equipment(spotter, medkit);
            Popups();
            UserPreferences.Spotters = 3;
            UserPreferences.HardCurrency = 10;
            // The popup starts hidden so the click below has to open it.
            PowerupButton button = Make<PowerupButton>("PowerupButton", b => b.powerupPopup.SetActive(false));
            EngineLoop.Tick();

            Click(button.gameObject);
            Assert.True(button.powerupPopup.activeSelf);
            // Three uses empty the spotters and bring boostUsePrice to maxBoostUsePrice.
            for (int i = 0; i < 3; i++) button.UsePowerup(spotter);
            Assert.Equal((0, PowerupButton.maxBoostUsePrice), (UserPreferences.Spotters, PowerupButton.boostUsePrice));

            // The shop still charges the item's price of 2: 10 → 8 eagles, one medkit.
            BoostItem shop = Make<BoostItem>("MedkitShop", b => b.itemType = medkit);
            Click(shop.buyButton.gameObject);
            Confirm();
            Assert.Equal((1, 8f), (UserPreferences.Medkits, UserPreferences.HardCurrency));
        }

        [Fact]
        public void WithTooFewEaglesTheShopBuysNothing()
        {
            MedikitItem medkit = Item<MedikitItem>(UserPreferences.MEDKIT_KEY, 2);
            Equipment(medkit);
            Popups();
            // One eagle against a price of 2.
            UserPreferences.HardCurrency = 1;
            BoostItem shop = Make<BoostItem>("MedkitShop", b => b.itemType = medkit);
            EngineLoop.Tick();

            Click(shop.buyButton.gameObject);
            Confirm();

            Assert.Equal((0, 1f), (UserPreferences.Medkits, UserPreferences.HardCurrency));
        }

        [Fact]
        public void ASpotterUsedInTheBoostBarShowsHealthBarsForTenSeconds()
        {
            SceneManager.LoadScene("MainMenu");
            EngineLoop.Tick();
            SpotterItem spotter = Item<SpotterItem>(UserPreferences.SPOTTER_KEY, 2);
            Equipment(spotter);
            UserPreferences.Spotters = 2;
            var bars = new List<string>();
            On("EnemyHealthBar.ShowAllHealthbars", () => bars.Add("show"));
            On("EnemyHealthBar.HideAllHealthbars", () => bars.Add("hide"));
            // spotterItem is set in setup, before the bar starts.
            BoostItemDisplay bar = Make<BoostItemDisplay>("Boosts", b => b.spotterItem = spotter);
            EngineLoop.Tick();

            // One use: 2 spotters become 1 and the show event fires at once.
            Click(bar.spotterDelegate.gameObject);
            Assert.Equal((1, "1", "show"), (UserPreferences.Spotters, bar.spotters.text, string.Join(",", bars)));
            // 10.1 s passes the ten-second span with a little to spare, so the hide event has
            // fired.
            EngineLoop.RunFor(10.1f);

            Assert.Equal(new[] { "show", "hide" }, bars);
            Assert.Equal(1, UserPreferences.LifetimeSpotters);
        }
    }

    public class CrateTests : ShopTest
    {
        /// The crate scene: the boosts, the popups and the rewards popup in the popup bundle.
        BuyCrateButton Crate(BonusCrateType type)
        {
            Popups();
            Equipment(Item<GrenadeItem>(UserPreferences.GRENADE_KEY, 2), Item<MedikitItem>(UserPreferences.MEDKIT_KEY, 2),
                Item<BulletTimeItem>(UserPreferences.ADRENALINE_KEY, 2));
            BundlePrefab<RewardsController>(r =>
            {
                r.gameObject.AddComponent<Animator>();
                // A single 1×1 texture and a mesh renderer with a Standard material, set before
                // the prefab is stored in the bundle.
                r.crateTextures = new Texture[] { new Texture2D(1, 1) };
                r.crateRenderer = new GameObject("crate").AddComponent<MeshRenderer>();
                r.crateRenderer.material = new Material(Shader.Find("Standard"));
            });
            // crateType is set in setup, before the button starts.
            return Make<BuyCrateButton>("Crate", c => c.crateType = type);
        }

        [Fact]
        public void TheFreeBasicCrateGivesGoodsThenWaitsFourHours()
        {
            BuyCrateButton crate = Crate(BonusCrateType.basic);
            // The menu's notification markers (their start-up checks left out): the free crate's marker.
            NotificationMarkerView marker = Make<NotificationMarkerView>("CrateMarker", v => Set(v, "notificationType", NotificationType.DailyCrateFreeBonus));
            // The controller watches only the crate's marker.
            Make<NotificationMarkersController>("Markers", c => { c.enabled = false; Set(c, "notificationViews", new List<NotificationMarkerView> { marker }); });
            var freeCollected = 0;
            On(BuyCrateButton.Events.FREE_BONUS_COLLECTED, () => freeCollected++);
            EngineLoop.Tick();
            Assert.True(crate.FreeLabel.activeSelf);
            Assert.Equal("0", crate.priceLabel.text);

            Click(crate.buyButton.gameObject);
            // Two ticks let the reward be handed out and the labels refresh.
            EngineLoop.Tick(2);

            Assert.Equal(1, freeCollected);
            Assert.InRange(UserPreferences.SoftCurrency, 600, 900);
            Assert.InRange(UserPreferences.HardCurrency, 1, 10);
            Assert.InRange(UserPreferences.Grenades + UserPreferences.Medkits + UserPreferences.Adrenalines, 1, 3);
            Assert.False(crate.FreeLabel.activeSelf);
            Assert.Equal(UserPreferences.BasicCratePrice.ToString(), crate.priceLabel.text);
            // Right after collecting, the timer shows 04:00:00, or 03:59:5x when some seconds have
            // passed by the check.
            Assert.Matches(@"^FreeIn 0(4:00:00|3:59:5\d)$", crate.timer.text);

            // 4 × 3600 + 1 = 14401 s before now, one second past the four-hour wait, so the next
            // tick offers the crate for free again.
            PersistentData.SetLong("dailyRewardTimeLocal", DailyChallengeController.localTime - 4 * 3600 - 1);
            EngineLoop.Tick();
            Assert.True(crate.FreeLabel.activeSelf);
        }

        [Fact]
        public void ASpecialCrateCostsFiftyEaglesAndIsRefusedWithFewer()
        {
            BuyCrateButton crate = Crate(BonusCrateType.special);
            var spent = Record<int>("SpendHardCurrency", n => n.ToString());
            UserPreferences.HardCurrency = 49;
            EngineLoop.Tick();

            // With 49 eagles against a price of 50 the click buys nothing: both currencies stay as
            // they were.
            Click(crate.buyButton.gameObject);
            EngineLoop.Tick(2);
            Assert.Equal((49f, 0f), (UserPreferences.HardCurrency, UserPreferences.SoftCurrency));

            UserPreferences.HardCurrency = 60;
            Click(crate.buyButton.gameObject);
            Confirm();

            // Only the 50-eagle price appears among the spends; 60 − 50 = 10, so the range 11 to
            // 70 means the crate added between 1 and 60 eagles.
            Assert.Equal(new[] { "50" }, spent);
            Assert.InRange(UserPreferences.SoftCurrency, 3000, 10000);
            Assert.InRange(UserPreferences.HardCurrency, 11, 70);
        }
    }

    public class SkinTests : ShopTest
    {
        static WeaponSkin Skin(string key, int price, bool soft)
        {
            WeaponSkin skin = ScriptableObject.CreateInstance<WeaponSkin>();
            skin.uniqueKey = skin.displayName = key;
            skin.Price = price;
            skin.CurrencyTypeIsSoft = soft;
            return skin;
        }

        /// The arsenal's skins panel for a weapon shown in the carousel: ten skin buttons in a scroll view.
        static SkinsUI SkinsPanel(WeaponItem weapon)
        {
            Make<UUI>("UUI");
            Make<GearPreviewMeister>("GearPreviewMeister");
            SwitchNavigatorClass carousel = Make<SwitchNavigatorClass>("Carousel", n =>
            {
                foreach (string point in new[] { "pointCenter", "pointLeftBorder", "pointRightBorder", "pointLeftHidden", "pointRightHidden" })
                    new GameObject(point).transform.SetParent(n.navigatePoints.transform, false);
            });
            GearPreview preview = Preview();
            EngineLoop.Tick();
            preview.SetCurrentGear(weapon);
            // The preview becomes the first graphics holder's only item, after the tick and
            // SetCurrentGear.
            carousel.itemsGraphicsHolderList[0].itemsGraphics = new List<GameObject> { preview.gameObject };

            var scroll = new GameObject("Scroll");
            scroll.transform.SetParent(carousel.transform, false);
            scroll.AddComponent<UnityEngine.UI.ScrollRect>();
            var buttons = new GameObject("Buttons");
            buttons.AddComponent<RectTransform>();
            buttons.transform.SetParent(scroll.transform, false);
            // Ten buttons, more than the three skins; the panel uses only as many as the weapon
            // has.
            for (int i = 0; i < 10; i++)
            {
                var button = new GameObject("Skin" + i);
                button.transform.SetParent(buttons.transform, false);
                button.AddComponent<UnityEngine.UI.Button>();
                foreach (string part in new[] { "Name", "BackgroundBorder", "PlaceForWeapon", "SkinStatus" })
                {
                    var child = new GameObject(part);
                    child.transform.SetParent(button.transform, false);
                    if (part == "Name") child.AddComponent<UnityEngine.UI.Text>();
                    else if (part == "SkinStatus") child.AddComponent<UUIExtendedLocalize>();
                    else child.AddComponent<UnityEngine.UI.Image>();
                }
            }
            // The panel sits under the scroll view, its buttons' parent set before it starts.
            return Make<SkinsUI>("Skins", u => Set(u, "_SkinsButtonsParent", buttons), scroll.transform);
        }

        [Fact]
        public void AnOwnedWeaponsSkinIsBoughtThenEquipped()
        {
            // The standard skin is free, the desert skin costs 300 coins and the gold skin 20
            // eagles.
            WeaponSkin standard = Skin("standard", 0, true), desert = Skin("desert", 300, true), gold = Skin("gold", 20, false);
            WeaponItem rifle = Weapon("rifle", 0, true);
            rifle.availableSkins = new[] { standard, desert, gold };
            Equipment(rifle);
            Popups();
            PersistentDataAccessors.EquipItemToPrimarySlot("rifle");
            var bought = Record<WeaponSkin>("itemHasBeenPurchased", k => k.uniqueKey);
            UserPreferences.SoftCurrency = 500;
            SkinsUI skins = SkinsPanel(rifle);
            EngineLoop.Tick(2);
            Assert.Equal(3, skins._CurrentButtonsCount);

            // Index 1 is the desert skin: 500 − 300 = 200 coins left, and the bought skin becomes
            // the equipped one.
            skins.ButtonPressed(1);
            skins.OnBuyButtonPressed();
            Confirm();

            Assert.Equal(new[] { "desert" }, bought);
            Assert.Equal(200f, UserPreferences.SoftCurrency);
            Assert.Same(desert, PersistentDataAccessors.GetEquippedSkinItem(rifle));

            // This test gives no eagles, so the gold skin isn't bought and stays locked.
            skins.ButtonPressed(2);
            skins.OnBuyButtonPressed();
            Confirm();
            Assert.Equal(new[] { "desert" }, bought);
            Assert.True(PersistentDataAccessors.IsSkinLocked("gold"));

            skins.ButtonPressed(0);
            // EquipSkinButton is a private field, read through reflection.
            var equipButton = (UnityEngine.UI.Button)skins.GetType().GetField("EquipSkinButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(skins);
            Assert.True(equipButton.gameObject.activeSelf);
            // Equipping the owned standard skin costs nothing: coins stay at 200.
            skins.OnEquipeButtonPressed();
            Assert.Same(standard, PersistentDataAccessors.GetEquippedSkinItem(rifle));
            Assert.Equal(200f, UserPreferences.SoftCurrency);
        }
    }

    public class ArsenalTests : ShopTest
    {
        /// One stat stripe of the arsenal as its prefab is laid out.
        static ArsenalWeaponParameters Stripe(int type)
        {
            // Built inactive so typeNumber is set before the stripe starts.
            var go = new GameObject("Stripe" + type);
            go.SetActive(false);
            go.AddComponent<UnityEngine.UI.Image>();
            Type text = typeof(UnityEngine.UI.Text), image = typeof(UnityEngine.UI.Image);
            Path(go.transform, "Child/small_stripe", image);
            Path(go.transform, "Child/main_icon", image);
            Path(go.transform, "Child/Show_state/parameters_Text", text);
            Path(go.transform, "Child/Show_state/ParameterStripeName_Text", text);
            // Three upgrade steps, one for each level Weapon gives a stat.
            for (int i = 0; i < 3; i++) Path(go.transform, "Child/Upgrade_state/Upgrade_stripes/Step" + i, image);
            Path(go.transform, "Child/Upgrade_state/UpgradeCost_Text", text);
            Path(go.transform, "Child/Upgrade_state/UpgradeCost_Text/money_icon");
            Path(go.transform, "Child/Upgrade_state/UpgradeValues_Text", text);
            Path(go.transform, "Child/Upgrade_state/ParameterStripeName_Text", text);
            var stripe = go.AddComponent<ArsenalWeaponParameters>();
            stripe.typeNumber = type;
            go.SetActive(true);
            return stripe;
        }

        /// The arsenal screen: its stripes, the slot choice, the menu camera, the weapon carousel (hidden) and previews.
        ArsenalUI Arsenal()
        {
            GearPreview previewPrefab = Preview();
            Make<GearPreviewMeister>("GearPreviewMeister", m => Set(m, "_GearPreviewPrefab", previewPrefab.gameObject));
            var carousel = new GameObject("ArsenalPanel");
            // The carousel is left inactive all test long.
            carousel.SetActive(false);
            foreach (string point in new[] { "pointCenter", "pointLeftBorder", "pointRightBorder", "pointLeftHidden", "pointRightHidden" })
                Path(carousel.transform, "Points/" + point);
            // navigatePoints is set on the component while its object is still inactive.
            carousel.AddComponent<SwitchNavigatorClass>().navigatePoints = Path(carousel.transform, "Points");
            foreach (string category in new[] { "PISTOL", "SMG", "ASSAULT", "SHOTGUN", "HEAVY", "SNIPER" })
                Path(carousel.transform, "Weapons/" + category);
            Set(carousel.AddComponent<ArsenalWeaponController>(), "parentForAllCategories", Path(carousel.transform, "Weapons"));
            Make<UUI>("UUI", u => u._ArsenalPanel = carousel);
            Make<CameraMenuZoom>("MenuCamera", c => Set(c, "pointCenterWeapons", new GameObject("Center").transform));
            Make<WeaponRotatingController>("WeaponRotation");
            Make<PersistentAssets>("PersistentAssets", a => a.graphics = new GraphicsList());
            new GameObject("RestoreUpgradesDelivery").AddComponent<RestoreUpgradesDelivery>();
            // Four stripes with type numbers 0 to 3, each already active before ArsenalUI receives
            // them.
            var stripes = new[] { Stripe(0), Stripe(1), Stripe(2), Stripe(3) };
            SlotSelection slots = Make<SlotSelection>("SlotSelection", p =>
            {
                // Each slot button is made by Make under the popup, so its own fields are filled
                // too.
                Set(p, "_primarySlotButton", Make<WeaponSlotButton>("Primary", null, p.transform));
                Set(p, "_secondarySlotButton", Make<WeaponSlotButton>("Secondary", null, p.transform));
            });
            ArsenalUI arsenal = Make<ArsenalUI>("Arsenal", a =>
            {
                Set(a, "_StripesWithParameters", stripes);
                a.slotSelectionPopup = slots;
                // MainButton was filled by Make, since Button is one of the Widgets; here it gets
                // an Image as its targetGraphic.
                var main = (UnityEngine.UI.Button)a.GetType().GetField("MainButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a);
                main.targetGraphic = main.gameObject.AddComponent<UnityEngine.UI.Image>();
                var power = new RectTransform[4];
                for (int i = 0; i < 4; i++) power[i] = Path(a.transform, "Power/" + i, typeof(RectTransform)).GetComponent<RectTransform>();
                Set(a, "UpgradeTotalPowerStripes", power);
                foreach (string label in new[] { "WeaponStatusText", "MainButtonPriceText" })
                    ((Component)a.GetType().GetField(label, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a)).gameObject.AddComponent<UUIExtendedLocalize>();
                Path(a.transform, "CategoryButtonsParent/Pistols", typeof(UnityEngine.UI.Button));
                Set(a, "CategoryButtonsParent", a.transform.Find("CategoryButtonsParent").gameObject);
                // The delivery element is made inactive.
                var delivery = Make<UpgradeDeliveryElement>("DeliveryElement", null, a.transform, false);
                Set(a, "DeliveryElement", delivery.gameObject);
            });
            EngineLoop.Tick();
            return arsenal;
        }

        static string Price(ArsenalUI arsenal) { return Field<UnityEngine.UI.Text>(arsenal, "MainButtonPriceText").text; }

        /// <summary>
        /// Reads a non-public instance field declared on the object's own class; a private field of
        /// a base class isn't found, and a missing name ends in a NullReferenceException.
        /// </summary>
        static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o); }

        [Fact]
        public void AWeaponIsBoughtEquippedAndUpgradedToItsLastLevel()
        {
            WeaponItem rifle = Weapon("rifle", 500, true), smg = Weapon("smg", 30, false);
            Equipment(rifle, smg);
            Popups();
            var bought = new List<string>();
            On<GearItem, string>("UserBuyItem", (i, view) => bought.Add(i.itemKey));
            var upgraded = new List<string>();
            On<GearItem, string, GearItemUpgrade, int>("UserUpgradeItem", (i, stat, u, level) => upgraded.Add(stat + level));
            UserPreferences.SoftCurrency = 1000;
            UserPreferences.HardCurrency = 3;
            ArsenalUI arsenal = Arsenal();

            arsenal.Show(rifle);
            Assert.Equal((ArsenalExtendedStates.buy, "500"), (arsenal._currentArsenalState, Price(arsenal)));
            arsenal.MainButtonPressed();
            Confirm();
            Assert.Equal(new[] { "rifle" }, bought);
            // 1000 − 500 = 500 coins left.
            Assert.Equal(500f, UserPreferences.SoftCurrency);
            Click(Field<WeaponSlotButton>(arsenal.slotSelectionPopup, "_primarySlotButton").gameObject);

            // The primary slot is stored under "pistol".
            Assert.Equal("rifle", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
            // Once equipped, the main button offers the level-1 upgrade at 100.
            Assert.Equal((ArsenalMainStates.equipped, "100"), (arsenal._currentMainArsenalState, Price(arsenal)));

            arsenal.MainButtonPressed();
            // The upgrade is paid when ordered, 500 − 100 = 400, and then waits for its delivery.
            Assert.Equal((ArsenalExtendedStates.delivery, 400f), (arsenal._currentArsenalState, UserPreferences.SoftCurrency));
            // 31 s of game time is enough for the delivery to finish; the event names the stat and
            // the new level.
            EngineLoop.RunFor(31f);
            Assert.Equal(new[] { "accuracy1" }, upgraded);
            // The price label keeps 100 until stripe 0 is picked again, and then shows the level-2
            // price of 200.
            Assert.Equal("100", Price(arsenal));
            arsenal.ParameterStripeButtonPressed(0);
            Assert.Equal("200", Price(arsenal));

            arsenal.MainButtonPressed();
            // 400 − 200 = 200 coins left.
            Assert.Equal((ArsenalExtendedStates.delivery, 200f), (arsenal._currentArsenalState, UserPreferences.SoftCurrency));
            arsenal.InstantDeliveryButtonPressed();

            Assert.Equal(new[] { "accuracy1", "accuracy2" }, upgraded);
            // Instant delivery cost one eagle here: 3 → 2.
            Assert.Equal(2f, UserPreferences.HardCurrency);
            arsenal.ParameterStripeButtonPressed(0);
            // Both levels are bought, so the stripe shows MAX and the main button is disabled.
            Assert.Equal("MAX", Price(arsenal));
            Assert.False(Field<UnityEngine.UI.Button>(arsenal, "MainButton").interactable);
        }

        [Fact]
        public void AWeaponForEaglesIsRefusedWithTooFewThenBoughtForTheSecondSlot()
        {
            WeaponItem smg = Weapon("smg", 30, false);
            Equipment(Weapon("rifle", 500, true), smg);
            Popups();
            UserPreferences.HardCurrency = 29;
            ArsenalUI arsenal = Arsenal();

            arsenal.Show(smg);
            arsenal.MainButtonPressed();
            Confirm();
            // 29 eagles against a price of 30: nothing is bought and the arsenal stays in its buy
            // state.
            Assert.False(PersistentDataAccessors.ItemIsBought(smg));
            Assert.Equal(29f, UserPreferences.HardCurrency);
            Assert.Equal(ArsenalExtendedStates.buy, arsenal._currentArsenalState);

            UserPreferences.HardCurrency = 31;
            arsenal.MainButtonPressed();
            Confirm();
            Click(Field<WeaponSlotButton>(arsenal.slotSelectionPopup, "_secondarySlotButton").gameObject);

            // 31 − 30 = 1 eagle left.
            Assert.Equal(1f, UserPreferences.HardCurrency);
            // The secondary slot is stored under "weapon"; the primary slot stays empty.
            Assert.Equal(("smg", ""), (PersistentDataAccessors.GetEquippedItemInSlot("weapon"), PersistentDataAccessors.GetEquippedItemInSlot("pistol")));
            Assert.Equal(ArsenalMainStates.equipped, arsenal._currentMainArsenalState);
        }

        [Fact]
        public void AWeaponOnPromotionIsSoldAtItsPromoPriceWhichIsRestoredWhenTheArsenalCloses()
        {
            WeaponItem rifle = Weapon("promoRifle", 500, true);
            Equipment(rifle, Weapon("smg", 30, false));
            Popups();
            UserPreferences.SoftCurrency = 1000;
            ArsenalUI arsenal = Arsenal();
            // Any promos already held by the manager are cleared before this one is set.
            WeaponArsenalPromoManager.ClearAllPromos();
            WeaponArsenalPromoManager.SetWeaponPromo(rifle, 80);

            arsenal.Show(rifle);
            // The promo price is 400, that is 80 percent of the rifle's 500.
            Assert.Equal((ArsenalExtendedStates.promo, "400"), (arsenal._currentArsenalState, Field<UnityEngine.UI.Text>(arsenal, "SaleElementCurrentPriceText").text));
            arsenal.MainButtonPressed();
            Confirm();

            Assert.True(PersistentDataAccessors.ItemIsBought(rifle));
            // 1000 − 400 = 600 coins left, and the sale ends the promo.
            Assert.Equal(600f, UserPreferences.SoftCurrency);
            Assert.False(WeaponArsenalPromoManager.IsPromoFor(rifle));
            // Turning the arsenal off restores the rifle's list price of 500.
            arsenal.gameObject.SetActive(false);
            Assert.Equal(500, rifle.Price);
        }
    }
}

/*
 * Tests the shop's real-money purchases and promotions, energy spending and refill, and the ad
 * bridge's rewards. Each shop test builds a slice of the menu scene through Make: components are
 * added to inactive objects and their fields filled by reflection, so Awake sees the fields
 * already set. Shop then wires popups, two packs plus any extras, the store controller and a
 * coins-tab list, and ticks twice so the buttons exist. Tests click buttons by ButtonID and record
 * PURCHASE_FAILED and PURCHASE_SUCCESS events in per-instance lists. Static singletons and caches
 * are reset in constructors, and EnergyTests and AdvertTests reuse ShopTests' helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galnovia.IAPs;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 14: the shop list buys real-money packs through PMPurchaseController and the IAPs manager on the billing stand-in.
    public class ShopTests : GameTest
    {
        /// <summary>
        /// Failures are recorded as "id: message", so these ids make up the expected strings.
        /// </summary>
        const string PiggyId = "mobi.galnovia.gunreloaded.piggybank";
        const string CoinsId = "mobi.galnovia.gunreloaded.coins500";

        /// <summary>
        /// xUnit makes a new instance for each test, so these lists start empty every time.
        /// </summary>
        readonly List<string> failures = new List<string>();
        readonly List<string> bought = new List<string>();

        public ShopTests()
        {
            // The promotions cache and the IAPs manager singleton are static, so they are cleared
            // to keep one test's state out of the next.
            ResetStatic(typeof(PeriodicalPromotions), "_currentPromotions", null);
            ResetStatic(typeof(IAPsManager), "instance", null);
            // The handlers are registered here and removed in Dispose, so only this instance's
            // purchases fill its lists.
            Evt<string, string, IAPTransactionData>.Register(PMPurchaseController.Events.PURCHASE_FAILED, OnFailed);
            Evt<PMProductInfo, IAPTransactionData>.Register(PMPurchaseController.Events.PURCHASE_SUCCESS, OnBought);
        }

        public override void Dispose()
        {
            Evt<string, string, IAPTransactionData>.Unregister(PMPurchaseController.Events.PURCHASE_FAILED, OnFailed);
            Evt<PMProductInfo, IAPTransactionData>.Unregister(PMPurchaseController.Events.PURCHASE_SUCCESS, OnBought);
            base.Dispose();
        }

        void OnFailed(string message, string id, IAPTransactionData data) { failures.Add(id + ": " + message); }

        void OnBought(PMProductInfo product, IAPTransactionData data) { bought.Add(product.productID); }

        /// <summary>
        /// GetField returns null when no such private static field exists, and the SetValue call
        /// then throws.
        /// </summary>
        internal static void ResetStatic(System.Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// A scene component whose serialized fields are set before its Awake runs.
        internal static T Make<T>(string name, Transform parent = null, params object[] fields) where T : Component
        {
            return Make<T>(new GameObject(name), parent, fields);
        }

        /// <summary>
        /// The fields array alternates name and value, for example ("Camera2D", cam2D, "Camera3D",
        /// cam3D) sets two fields. An odd length indexes past the end. Deactivating first defers
        /// Awake and OnEnable until SetActive(true), after every Set is done.
        /// </summary>
        internal static T Make<T>(GameObject go, Transform parent, params object[] fields) where T : Component
        {
            go.SetActive(false);
            // Passing false to SetParent keeps the local position instead of the world one.
            if (parent != null) go.transform.SetParent(parent, false);
            T c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
            go.SetActive(true);
            return c;
        }

        internal static UILabel Label(Transform parent) { return Make<UILabel>("label", parent); }

        /// <summary>
        /// The Android id and the name both get the same id, and TradableGoods pairs a pack of soft
        /// currency with the given price.
        /// </summary>
        internal static PMProductInfo Product(string id, PMPurchaseController.TabType tab, GameObject prefab, float soft, Price price)
        {
            var p = new PMProductInfo { tabType = tab, buttonPrefab = prefab };
            Set(p, "productIDForAndroid", id);
            Set(p, "_name", id);
            Set(p, "_TradableGoods", new TradableGoods(new VirtualGoodsPack { SoftCurrency = soft }, price));
            return p;
        }

        /// The menu scene's part: popups, the store with its packs, and the coins tab of the shop list.
        internal PMProductsList Shop(params PMProductInfo[] extra)
        {
            // A popup loader with a 2D and a 3D camera.
            Make<PopupLoader>("Popups", null, "Camera2D", new GameObject("2D").AddComponent<Camera>(),
                "Camera3D", new GameObject("3D").AddComponent<Camera>());
            GameObject prefabs = new GameObject("Prefabs");
            // The inactive parent keeps the button templates inactive in the hierarchy, so their
            // components never wake as scene objects.
            prefabs.SetActive(false);
            var button = new GameObject("PiggyButton");
            button.transform.SetParent(prefabs.transform, false);
            var piggyButton = button.AddComponent<PurchaseButtonPiggyBank>();
            foreach (string label in new[] { "stashedCoins", "stashedEagles", "stashedBoosts", "price" }) Set(piggyButton, label, Label(button.transform));
            Set(piggyButton, "infoButton", Make<UIButtonDelegate>("info", button.transform));
            var promoButton = Make<PurchaseButtonPromo>("PromoButton", prefabs.transform);
            foreach (string label in new[] { "productName", "_ProductNameLonely", "oldPrice", "newPrice", "timer", "_SoftCurrencyLabel", "_HardCurrencyLabel" })
                Set(promoButton, label, Label(promoButton.transform));
            foreach (string group in new[] { "_SoftCurrencyGO", "_HardCurrencyGO" })
            {
                var icons = new GameObject(group);
                icons.transform.SetParent(promoButton.transform, false);
                Set(promoButton, group, icons);
            }
            Set(promoButton, "_centerPrice", Make<UIText>("centerPrice", promoButton.transform));

            // The piggy pack costs 4.99 under All, and the 500-coin pack costs 0.99 under Coins.
            // Both use the piggy button prefab.
            var products = new List<PMProductInfo>
            {
                Product(PiggyId, PMPurchaseController.TabType.All, button, 0f, new Price(Currency.real, 4.99f)),
                Product(CoinsId, PMPurchaseController.TabType.Coins, button, 500f, new Price(Currency.real, 0.99f)),
            };
            products.AddRange(extra);
            // The store is made after its product list is complete, extras included, so it wakes
            // with all of them.
            Make<PMPurchaseController>("Store", null, "_products", products);

            var scroll = new GameObject("Scroll");
            scroll.AddComponent<UIPanel>();
            scroll.AddComponent<UIScrollView>();
            var grid = new GameObject("List");
            grid.AddComponent<UIGridVariableSize>();
            // The list sits under the scroll object, shows the Coins tab, has no extra items, and
            // uses the promo button prefab.
            var list = Make<PMProductsList>(grid, scroll.transform, "extraItems", new GameObject[0], "currentTabType", PMPurchaseController.TabType.Coins,
                "promoButtonPrefab", promoButton.gameObject);
            // Two ticks let Start run, so the list's buttons exist before Button looks them up.
            EngineLoop.Tick(2);
            return list;
        }

        static PurchaseButtonBase Button(PMProductsList list, int id)
        {
            // Single throws if no button, or more than one, carries the id.
            return list.GetComponentsInChildren<PurchaseButtonBase>().Single(b => b.ButtonID == id);
        }

        [Fact]
        public void UnpaidBilling_FailsEveryTimeAndGrantsNothing()
        {
            PMProductsList list = Shop();

            Button(list, 0).OnClick();
            EngineLoop.Tick(2);
            Button(list, 0).OnClick();
            EngineLoop.Tick(2);

            // With the piggy bank not shown, button 0 is the coins pack, and each of the two
            // clicks fails on its own.
            Assert.Equal(new[] { CoinsId + ": " + IAPsManager.Error.PURCHASING_UNAVAILABLE, CoinsId + ": " + IAPsManager.Error.PURCHASING_UNAVAILABLE }, failures);
            Assert.Empty(bought);
            Assert.Equal(0f, UserPreferences.SoftCurrency);
        }

        [Fact]
        public void PaidButRefusedReceipt_GrantsNothingAndLeavesThePiggyBankAndTheOffer()
        {
            // The purchasing module answers paid, so the failures asserted below come from receipt
            // verification and not from billing being unavailable.
            UnityEngine.Purchasing.StandardPurchasingModule.TestAnswersPaid = true;
            UserPreferences.PiggyBankVisible = true;
            // Both the soft currency and the piggy bank's gathered amount are expected to still be
            // 500 afterwards.
            UserPreferences.SoftCurrency = 500;
            PMProductInfo promo = Product(CoinsId + "promo", PMPurchaseController.TabType.Coins, null, 800f, new Price(Currency.real, 0.99f));
            // The promo pack stays hidden until SetPromotion shows it in place of the coins pack.
            Set(promo, "visible", false);
            PMProductsList list = Shop(promo);
            PeriodicalPromotions.SetPromotion(promo, PMPurchaseController.Instance.GetProductInfoForID(CoinsId), 3600);
            EngineLoop.Tick(2);

            // With the piggy bank visible, button 0 is the piggy pack and button 1 the promo, as
            // the order of the asserted failures shows.
            Button(list, 0).OnClick();
            EngineLoop.Tick(2);
            Button(list, 1).OnClick();
            EngineLoop.Tick(2);

            Assert.Equal(new[] { PiggyId + ": " + IAPsManager.Error.IAP_VERIFICATION_ERROR, promo.productID + ": " + IAPsManager.Error.IAP_VERIFICATION_ERROR }, failures);
            Assert.Empty(bought);
            Assert.Equal(500f, UserPreferences.SoftCurrency);
            Assert.Equal(500, PiggyBank.SoftCurrencyGathered);
            Assert.Single(PeriodicalPromotions.GetCurrPromos());
            // The base coins pack stays hidden because the promotion is still running.
            Assert.False(PMPurchaseController.Instance.GetProductInfoForID(CoinsId).visibleInStore);
        }

        [Fact]
        public void IAPPromotion_ReplacesItsBaseUntilItEnds()
        {
            var cleared = new List<string>();
            EvtDelegate<TimePromotionData> onCleared = p => cleared.Add(p.ID);
            Evt<TimePromotionData>.Register(PeriodicalPromotions.Events.PROMO_CLEARED, onCleared);
            PMProductInfo promo = Product(CoinsId + "promo", PMPurchaseController.TabType.Coins, null, 800f, new Price(Currency.real, 0.99f));
            Set(promo, "visible", false);
            Shop(promo);
            PMProductInfo coins = PMPurchaseController.Instance.GetProductInfoForID(CoinsId);

            TimePromotionData data = PeriodicalPromotions.SetPromotion(promo, coins, 3600);
            // Setting the same promotion again returns the same data object instead of a second
            // entry.
            Assert.Same(data, PeriodicalPromotions.SetPromotion(promo, coins, 3600));
            Assert.False(coins.visibleInStore);
            Assert.True(promo.visibleInStore);

            // Read back from the saved data after its hour is over.
            ResetStatic(typeof(PeriodicalPromotions), "_currentPromotions", null);
            // Clearing the cache makes GetCurrPromos reload from saved data. The start is one full
            // duration back, 3600 s before the local time, so the promotion has reached its end.
            Galnovia.PersistentData.SetLong(data.ID + "_start", DailyChallengeController.localTime - 3600, true);
            Assert.Empty(PeriodicalPromotions.GetCurrPromos());
            // The handler is removed before the asserts, because a failing assert would skip any
            // line after it.
            Evt<TimePromotionData>.Unregister(PeriodicalPromotions.Events.PROMO_CLEARED, onCleared);

            Assert.Equal(new[] { data.ID }, cleared);
            // Clearing the promotion swaps visibility back: the base pack is shown again and the
            // promo pack hidden.
            Assert.True(coins.visibleInStore);
            Assert.False(promo.visibleInStore);
        }

        [Fact]
        public void RestoreWithNothingToRestore_ReportsFailureAndGrantsNothing()
        {
            Shop();
            var restored = new List<string>();
            EvtDelegate<string> onFailed = m => restored.Add(m);
            Evt<string>.Register(PMPurchaseController.Events.RESTORE_FAILED, onFailed);

            // SendMessage calls OnClick by name on the object's components, whatever the method's
            // access level.
            new GameObject("Restore").AddComponent<ButtonRestorePurchases>().SendMessage("OnClick");
            EngineLoop.Tick(2);
            Evt<string>.Unregister(PMPurchaseController.Events.RESTORE_FAILED, onFailed);

            Assert.Single(restored);
            Assert.Equal(0f, UserPreferences.SoftCurrency);
        }
    }

    /// Job 17: energy is spent, refilled over time by the persistent object's clock, and bought for eagles.
    public class EnergyTests : GameTest
    {
        public EnergyTests()
        {
            // The cached energy is reset to -1 and saving preferences is turned on for each test.
            ShopTests.ResetStatic(typeof(DailyChallengeController), "_cachedCurrentEnergy", -1);
            DailyChallengeController.CanSavePrefs = true;
        }

        [Fact]
        public void SpentEnergy_RefillsOneUnitPerIntervalPassed()
        {
            new GameObject("Persistent").AddComponent<PersistentObject>();
            new GameObject("Timestamp").AddComponent<GetTimeStamp>();
            EngineLoop.Tick(2);

            DailyChallengeController.UseEnergy(3);
            DailyChallengeController.UseEnergy(6);
            Assert.Equal(5, DailyChallengeController.GetCurrentEnergy());
            // Right after spending, the wait for the next unit is one interval of about 300 s,
            // with 2 s allowed for elapsed time.
            Assert.InRange(DailyChallengeController.GetTimeUntilNextEnergy(), 298, 300);

            // Six and a half minutes pass: the saved deadline lies 400 s back on the game's clock.
            Galnovia.PersistentData.SetString("nextEnergyTimeLocal", (DailyChallengeController.localTime - 400).ToString(), false);
            // 0.6 s of frames lets the persistent object's clock read the moved deadline.
            EngineLoop.RunFor(0.6f);

            // Energy goes from 5 to 7, and the wait starts again at a full interval.
            Assert.Equal(7, DailyChallengeController.GetCurrentEnergy());
            Assert.InRange(DailyChallengeController.GetTimeUntilNextEnergy(), 298, 300);
        }

        [Fact]
        public void BuyEnergy_RefillsForEaglesOnlyWhenTheyAreEnough()
        {
            // A popup loader is in the scene when BuyEnergy runs without enough eagles.
            ShopTests.Make<PopupLoader>("Popups", null, "Camera2D", new GameObject("2D").AddComponent<Camera>(),
                "Camera3D", new GameObject("3D").AddComponent<Camera>());
            DailyChallengeController.UseEnergy(8);

            DailyChallengeController.BuyEnergy();
            EngineLoop.Tick(2);
            // Without eagles, the buy leaves energy at 0.
            Assert.Equal(0, DailyChallengeController.GetCurrentEnergy());

            UserPreferences.HardCurrency = 25;
            DailyChallengeController.BuyEnergy();
            Assert.Equal(8, DailyChallengeController.GetCurrentEnergy());
            // Buying with 25 eagles refills energy to 8 and costs 10, leaving 15.
            Assert.Equal(15f, UserPreferences.HardCurrency);
        }
    }

    /// Job 16: the ad bridge's video icon sets a reward that a rewarded result pays once.
    public class AdvertTests : GameTest
    {
        [Fact]
        public void RewardedResult_PaysTheIconsRewardAndAnUnfinishedOneNothing()
        {
            ShopTests.ResetStatic(typeof(Adunion4Unity), "mInstance", null); // a fresh start
            Adunion4Unity.Instance.CloseBanner(); // as SceneLoader wakes: the ad bridge's first use makes its callback object
            AdVedioCallBack bridge = AdVedioCallBack.Instance;
            // The free-coins icon sets the reward that a later result pays.
            bridge.ShowDelayIcon(AdVedioCallBack.IconType.freeCoins);
            EngineLoop.Tick(2);

            // The result "0" pays nothing, and "1" then pays the icon's 5000 soft currency.
            bridge.handleResult("0");
            Assert.Equal(0f, UserPreferences.SoftCurrency);
            bridge.handleResult("1");
            Assert.Equal(5000f, UserPreferences.SoftCurrency);
        }
    }
}

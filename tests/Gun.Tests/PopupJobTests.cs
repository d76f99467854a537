/*
 * Drives the popup flows of promotions, rewarded videos, daily tasks and the weekly login reward
 * through the popup loader and its bundle of prefabs. Each test builds only the UI objects its
 * flow touches, wiring their private fields by reflection, then clicks or ticks the engine loop
 * and checks the currencies, texts and popups shown. Static state from earlier tests is cleared in
 * the constructor, and Dispose destroys the task manager and weekly rewards before the base
 * cleanup. Shown looks up the currently open popup of a type, while Text and Get read private
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Galnovia;
using Gun.Features.DailyRewards;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// The popup paths of the promotion, advert, daily task and login reward jobs, through the popup loader and its bundle.
    public class PopupJobTests : ShopTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these resets run before every test and
        /// clear the cached promotions and the advert singleton.
        /// </summary>
        public PopupJobTests()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(PeriodicalPromotions).GetField("_currentPromotions", statics).SetValue(null, null);
            typeof(Adunion4Unity).GetField("mInstance", statics).SetValue(null, null);
            // Called after the resets so the popup setup starts from the cleared statics.
            Popups();
        }

        /// <summary>
        /// Runs after each test, before the base class cleanup.
        /// </summary>
        public override void Dispose()
        {
            // What the scene's end would do: the task manager and the weekly rewards take their handlers off the events.
            foreach (var manager in UnityEngine.Object.FindObjectsOfType<DailyTaskManager>()) UnityEngine.Object.Destroy(manager.gameObject);
            foreach (var rewards in UnityEngine.Object.FindObjectsOfType<WeeklyRewardsController>()) UnityEngine.Object.Destroy(rewards.gameObject);
            // Destroy takes effect at the end of a frame, so one tick is needed before the base
            // cleanup runs.
            EngineLoop.Tick();
            // Removes the time server config registered by the login reward test so the next test
            // does not find it.
            Resources.Register(GetTimeStamp.configPath, null);
            base.Dispose();
        }

        /// The menu's promotion tile with its groups, labels and timer.
        PromotionController PromotionTile()
        {
            // Each label field is filled with a UILabelExt on a child named after the field; the
            // timer and main icon children are made the same way.
            return Make<PromotionController>("PromotionTile", p =>
            {
                foreach (string label in new[] { "promotionName", "promotionTimeLeft", "_BadgeLabel" })
                    Set(p, label, Path(p.transform, label, typeof(UILabelExt)).GetComponent<UILabelExt>());
                Set(p, "promoTimer", Path(p.transform, "timer", typeof(PromoTimer)).GetComponent<PromoTimer>());
                Path(p.transform, "_PromoMainIcon", typeof(UISprite), typeof(UITexture));
                // The icon field holds the child GameObject itself, found by name after Path
                // creates it.
                Set(p, "_PromoMainIcon", p.transform.Find("_PromoMainIcon").gameObject);
            });
        }

        /// <summary>
        /// CurrentPopups is keyed by the type's full name string; a popup that is not open gives
        /// null instead of an exception.
        /// </summary>
        T Shown<T>() where T : AbstractPopup
        {
            return PopupLoader.Instance.CurrentPopups.TryGetValue(typeof(T).ToString(), out AbstractPopup p) ? (T)p : null;
        }

        /// <summary>
        /// Reads a private label field and casts it to UILabel to return its text, for labels
        /// stored as UILabel or a type derived from it.
        /// </summary>
        static string Text(Component c, string field)
        {
            return ((UILabel)c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(c)).text;
        }

        // Job 16: the tile's free eagles ask AdvertPopup for a rewarded video; no video comes, so nothing is paid.
        [Fact]
        public void FreeEaglesForAVideo_PayNothingWhenNoVideoPlays()
        {
            // AdvertPopup is the only prefab in the bundle, so tapping the tile can open only that
            // popup.
            BundlePrefab<AdvertPopup>();
            new GameObject("Adverts").AddComponent<Adverts>();
            PromotionController tile = PromotionTile();
            var bonuses = new List<string>();
            EvtDelegate<string, int, int> onBonus = (name, soft, hard) => bonuses.Add(name + " " + hard);
            Evt<string, int, int>.Register("GameAnalytics.Bonus", onBonus);
            EngineLoop.Tick();

            Click(tile.gameObject);
            // Thirty frames give the popup loader time to load and show the popup.
            EngineLoop.Tick(30);

            AdvertPopup advert = Shown<AdvertPopup>();
            Assert.NotNull(advert);
            Assert.Contains("+++ ShowVideoAd: 18", Log);
            // No video has played yet, so the hard currency is still 0 and no purchase
            // confirmation has opened.
            Assert.Equal(0f, UserPreferences.HardCurrency);
            Assert.Null(Shown<ConfirmMonit>());
            // An unfinished video pays nothing either; a finished one pays its eagle.
            AdVedioCallBack.Instance.handleResult("0");
            // The first result leaves the currency at 0 and the second raises it to 1.
            Assert.Equal(0f, UserPreferences.HardCurrency);
            AdVedioCallBack.Instance.handleResult("1");
            Assert.Equal(1f, UserPreferences.HardCurrency);
            Evt<string, int, int>.Unregister("GameAnalytics.Bonus", onBonus);
            // The analytics bonus fires once, for the single eagle paid.
            Assert.Equal(new[] { "eaglesForVideoBonus 1" }, bonuses);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        // Job 15: a promotion set by PeriodicalPromotions takes the tile over; tapped it opens the packs; cleared, the free eagles come back.
        [Fact]
        public void APromotionSetByPeriodicalPromotions_ShowsOnTheTileUntilCleared()
        {
            PromotionController tile = PromotionTile();
            var map = new GameObject("UIMap");
            // A UI map with a packs node whose view starts hidden, so a tap on the tile can be
            // checked by UIMap's CurrentView.
            UINode packs = Path(map.transform, "packs", typeof(UINode)).GetComponent<UINode>();
            packs.view = Path(packs.transform, "packsView");
            packs.view.SetActive(false);
            map.AddComponent<UIMap>();
            EngineLoop.Tick();
            // Before any promotion the tile shows its free currency group.
            Assert.True(((GameObject)Get(tile, "_FreeCurrencyGroup")).activeSelf);

            // Both packs give 1000 coins; the offer costs 5 hard and the normal pack 10, so the
            // badge reads 10 / 5 = 200%.
            var promo = new TradableGoods(new VirtualGoodsPack { SoftCurrency = 1000, PackName = "Coin rain" }, new Price(Currency.hard, 5));
            var normal = new TradableGoods(new VirtualGoodsPack { SoftCurrency = 1000 }, new Price(Currency.hard, 10));
            TimePromotionData data = PeriodicalPromotions.SetPromotion(promo, normal, 3600);
            EngineLoop.Tick();

            Assert.True(((GameObject)Get(tile, "_PromoGroup")).activeSelf);
            Assert.False(((GameObject)Get(tile, "_FreeCurrencyGroup")).activeSelf);
            // The tile shows the pack name in capitals.
            Assert.Equal("COIN RAIN", Text(tile, "promotionName"));
            Assert.Equal("200%", Text(tile, "_BadgeLabel"));
            Click(tile.gameObject);
            Assert.Equal("packs", UIMap.instance.CurrentView);

            PeriodicalPromotions.ClearPromo(data);
            // Clearing the only promotion brings the free currency group back.
            Assert.True(((GameObject)Get(tile, "_FreeCurrencyGroup")).activeSelf);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        /// Two offers come while a promotion display shows: the one-second one runs out and the hour-long one takes over.
        static TimePromotionData RunOutTheFirstOfTwoOffers()
        {
            // The tile must have run a frame before the offers are set.
            EngineLoop.Tick();
            var price = new Price(Currency.hard, 5);
            TimePromotionData next = PeriodicalPromotions.SetPromotion(new TradableGoods(new VirtualGoodsPack { SoftCurrency = 1000, PackName = "Coin rain" }, price), 3600);
            // The one-second offer is set after the hour-long one, so it is the one the display
            // shows first.
            PeriodicalPromotions.SetPromotion(new TradableGoods(new VirtualGoodsPack { SoftCurrency = 500, PackName = "Flash" }, price), 1);
            System.Threading.Thread.Sleep(1000); // the clock of offers is the wall clock
            // Two seconds of frames let the display notice the expiry and switch to the hour-long
            // offer.
            EngineLoop.RunFor(2f);
            return next;
        }

        // Job 15: when the tile's offer runs out, the next one takes over the timer, which stops when that one is cleared too.
        [Fact]
        public void WhenTheTilesOfferRunsOut_TheNextOffersTimerStopsWhenItIsCleared()
        {
            PromotionController tile = PromotionTile();
            TimePromotionData next = RunOutTheFirstOfTwoOffers();
            Assert.Equal("COIN RAIN", Text(tile, "promotionName"));

            PeriodicalPromotions.ClearPromo(next);
            // A second of frames after the clear lets the timer stop, after which its label is
            // empty.
            EngineLoop.RunFor(1f);
            Assert.Equal(string.Empty, Text(tile, "promotionTimeLeft"));
        }

        // Job 15: the same on the top bar's promotion, whose timer writes a uGUI text.
        [Fact]
        public void WhenTheTopBarsOfferRunsOut_TheNextOffersTimerStopsWhenItIsCleared()
        {
            // Same wiring as PromotionTile, but with uGUI Text components and a UUIPromoTimer, and
            // the groups held as plain GameObjects.
            TopBarPromotionController bar = Make<TopBarPromotionController>("TopBar", p =>
            {
                foreach (string text in new[] { "promotionName", "promotionTimeLeft", "_BadgeLabel" })
                    Set(p, text, Path(p.transform, text, typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
                Set(p, "promoTimer", Path(p.transform, "timer", typeof(UUIPromoTimer)).GetComponent<UUIPromoTimer>());
                foreach (string group in new[] { "_TodaysBestDealGroup", "_PromoGroup", "_BadgeGroup", "_PromoMainIcon" }) Set(p, group, Path(p.transform, group));
            });
            TimePromotionData next = RunOutTheFirstOfTwoOffers();
            // The top bar's text fields are uGUI Text, so they are read with Get rather than Text.
            Assert.Equal("COIN RAIN", ((UnityEngine.UI.Text)Get(bar, "promotionName")).text);

            PeriodicalPromotions.ClearPromo(next);
            EngineLoop.RunFor(1f);
            Assert.Equal(string.Empty, ((UnityEngine.UI.Text)Get(bar, "promotionTimeLeft")).text);
        }

        // Job 15: an offer of 4500 coins at $2.99 over 3000 coins at $4.99: the tile's badge compares the prices the store gives.
        [Fact]
        public void AnIAPOffer_BadgeComparesTheStorePrices()
        {
            const string BaseId = "mobi.galnovia.gunreloaded.coins3000", OfferId = BaseId + "promo";
            // Store prices for both product ids; the badge must come from these since the packs
            // carry no amount of their own.
            UnityEngine.Purchasing.StandardPurchasingModule.TestPrices[BaseId] = new UnityEngine.Purchasing.ProductMetadata("$4.99", "3000 coins", "", "USD", 4.99m);
            UnityEngine.Purchasing.StandardPurchasingModule.TestPrices[OfferId] = new UnityEngine.Purchasing.ProductMetadata("$2.99", "4500 coins", "", "USD", 2.99m);
            // The packs' own prices are unset: only the store prices them.
            PMProductInfo basePack = ShopTests.Product(BaseId, PMPurchaseController.TabType.Coins, null, 3000f, new Price { CurrencyType = Currency.real });
            PMProductInfo offer = ShopTests.Product(OfferId, PMPurchaseController.TabType.Coins, null, 4500f, new Price { CurrencyType = Currency.real });
            // The store's private product list is filled with both packs so prices can be looked
            // up by id.
            Make<PMPurchaseController>("Store", s => Set(s, "_products", new List<PMProductInfo> { basePack, offer }));
            PromotionController tile = PromotionTile();
            EngineLoop.Tick(2);

            PeriodicalPromotions.SetPromotion(offer, basePack, 3600);

            // 4.99 / 2.99 is about 1.669, shown as 166%, so the badge compares prices alone and
            // not the coins per price.
            Assert.Equal("166%", Text(tile, "_BadgeLabel"));
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        // Job 15: an offer of two medkits is saved; read back after a restart, it still holds both.
        [Fact]
        public void ASavedOfferOfTwoCopies_LoadsBackWithBoth()
        {
            // The medkit is put in the gear catalogue so the saved offer can be rebuilt from its
            // key.
            GearItem medkit = Item<GearItem>("medkit", 10);
            Equipment(medkit);
            var pack = new VirtualGoodsPack();
            // The pack holds one gear added with a count of 2.
            pack.AddGear(medkit, 2);
            PeriodicalPromotions.SetPromotion(new TradableGoods(pack, new Price(Currency.hard, 5)), 3600);

            ShopTests.ResetStatic(typeof(PeriodicalPromotions), "_currentPromotions", null); // as after a restart
            TimePromotionData loaded = Assert.Single(PeriodicalPromotions.GetCurrPromos());
            // Reloaded, the offer lists the medkit twice, one entry per copy.
            Assert.Equal(new[] { medkit, medkit }, loaded.promoTradableGoods.Goods.Gears);
        }

        /// The day's task manager as the first scene holds it (kept, beside the ranks): one default week of rewards, no tasks drawn yet.
        static DailyTaskManager TaskManager()
        {
            // Two ranks, the second needing 100, are kept in persistent assets next to the
            // manager.
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = ScriptableObject.CreateInstance<RanksDefinition>();
            assets.ranks.ranks = new List<RanksDefinition.Rank> { new RanksDefinition.Rank(), new RanksDefinition.Rank { valueRequired = 100 } };
            return Make<DailyTaskManager>("DailyTaskManager", m =>
            {
                // WholeWeekRewards is a private nested type, so the arrays are built by
                // reflection: the list of weeks starts empty and the default template holds one
                // default week.
                Type week = typeof(DailyTaskManager).GetNestedType("WholeWeekRewards", BindingFlags.NonPublic);
                var template = Array.CreateInstance(week, 1);
                template.SetValue(Activator.CreateInstance(week), 0);
                Set(m, "_WeeklyRewards", Array.CreateInstance(week, 0));
                Set(m, "_WeeklyRewardsDefaultTemplate", template);
            });
        }

        // Job 18: the player changes a task on the daily tasks screen; confirmed, it costs one eagle and a new task takes its place.
        [Fact]
        public void ChangingADailyTask_CostsOneEagleAndReplacesIt()
        {
            // The tutorial is marked passed so the manager can draw tasks on Initialize.
            PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            DailyTaskManager manager = TaskManager();
            EngineLoop.Tick();
            // Initialize runs after one frame, once the manager and its assets have started.
            manager.Initialize();
            var cards = new List<DailyTasksScreenCard>();
            Make<DailyTasksScreen>("DailyTasksScreen", s =>
            {
                // Two card slots, one for each task checked below; each card gets an Animator.
                for (int i = 0; i < 2; i++)
                    cards.Add(Make<DailyTasksScreenCard>("Card", c => c.gameObject.AddComponent<Animator>(), Path(s.transform, "Slot" + i).transform));
                Set(s, "_WeekReward", Make<DailyTasksScreenWeekIndicator>("Week", d => Icon(d.rewardIcon), s.transform));
                Set(s, "_WholeDayReward", Make<DailyTasksScreenCurrentDayIndicator>("Day", d => Icon(d.rewardIcon), s.transform));
            });
            EngineLoop.Tick();
            DailyTask first = manager.CurrentTasks[0], second = manager.CurrentTasks[1];
            Assert.Equal(first.Description, cards[0].taskName.text);
            // Two eagles are enough for the change to be paid, and leave one after it.
            UserPreferences.HardCurrency = 2;
            // Cancelled, the change costs nothing.
            Click(cards[1].changeTaskButton.gameObject);
            EngineLoop.Tick();
            Click(Shown<ConfirmationPopup>().cancelButton);
            // Half a second lets the cancelled popup close before the task and currency are
            // checked.
            EngineLoop.RunFor(0.5f);
            Assert.Same(second, manager.CurrentTasks[1]);
            Assert.Equal(2f, UserPreferences.HardCurrency);

            Click(cards[1].changeTaskButton.gameObject);
            // Confirm comes from the base test class.
            Confirm();

            Assert.Equal(1f, UserPreferences.HardCurrency);
            Assert.Same(first, manager.CurrentTasks[0]);
            Assert.NotSame(second, manager.CurrentTasks[1]);
            // The new task is of another type, so the change did not just redraw the same kind of
            // task.
            Assert.NotEqual(second.GetType(), manager.CurrentTasks[1].GetType());
            Assert.Equal(manager.CurrentTasks[1].Description, cards[1].taskName.text);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        // Job 19: today's card of the weekly rewards popup pays its reward once, then shows as tomorrow's.
        [Fact]
        public void TodaysLoginReward_IsPaidOnceThenWaitsForTomorrow()
        {
            // The project's time server config: no server answers here, so the clock runs on local time.
            Resources.Register(GetTimeStamp.configPath, ScriptableObject.CreateInstance<GetTimeStampConfig>());
            // GetTimeStamp reads the config registered just above, so the registration must come
            // first.
            new GameObject("GetTimeStamp").AddComponent<GetTimeStamp>();
            Equipment();
            Make<GearPreviewMeister>("GearPreviewMeister", m => Set(m, "_GearPreviewPrefab", Preview().gameObject));
            Make<GearLoader>("GearLoader");
            Make<GearIconsStore>("GearIconsStore");
            // Three days of rewards: 500 coins on the first day, 5 eagles on the second, 900 coins
            // on the third.
            Make<WeeklyRewardsController>("WeeklyRewards", c => c.firstWeekDailyRewards = new[]
            {
                new VirtualGoodsPack { SoftCurrency = 500 }, new VirtualGoodsPack { HardCurrency = 5 }, new VirtualGoodsPack { SoftCurrency = 900 }
            });
            // The rewards popup gets a one-pixel crate texture and a renderer with the Standard
            // shader, so it can set the crate's look when it shows the reward.
            BundlePrefab<RewardsController>(r =>
            {
                r.gameObject.AddComponent<Animator>();
                r.gameObject.AddComponent<AudioSource>();
                r.RewardLabel = Path(r.transform, "RewardLabel", typeof(UILabelExt)).GetComponent<UILabelExt>();
                r.crateTextures = new Texture[] { new Texture2D(1, 1) };
                r.crateRenderer = new GameObject("crate").AddComponent<MeshRenderer>();
                r.crateRenderer.material = new Material(Shader.Find("Standard"));
            });
            BundlePrefab<WeeklyRewardsPopup>(p =>
            {
                p.gameObject.AddComponent<Animator>();
                Set(p, "_SpeechBubble", Make<MenuSpeechBubble>("Bubble", b =>
                {
                    Set(b, "uiLabel", Path(b.transform, "label", typeof(UILabelExt)).GetComponent<UILabelExt>());
                    Set(b, "_Animation", b.gameObject.AddComponent<UnityEngine.Animation>());
                }, p.transform, false));
                // One card container per reward day, each holding the claimed, current and future
                // card variants.
                var cards = new WeeklyRewardCardContainer[3];
                for (int i = 0; i < cards.Length; i++)
                    cards[i] = Make<WeeklyRewardCardContainer>("Day" + i, c =>
                    {
                        Set(c, "completedCard", Make<WeeklyRewardClaimedCard>("Claimed", null, c.transform));
                        Set(c, "claimableCard", Make<WeeklyRewardCurrentCard>("Current", null, c.transform));
                        Set(c, "futureCard", Make<WeeklyRewardFutureCard>("Future", null, c.transform));
                    }, p.transform);
                Set(p, "cards", cards);
            });
            var rewards = new List<string>();
            EvtDelegate<string, VirtualGoodsPack> onReward = (name, pack) => rewards.Add(name);
            Evt<string, VirtualGoodsPack>.Register("GameAnalytics.VirtualGoodsBonus", onReward);
            EngineLoop.Tick();

            // Opens the weekly popup as the menu would; three frames let it load and show.
            WeeklyRewardsController.DisplayWeeklyRewardsPopup(null);
            EngineLoop.Tick(3);
            WeeklyRewardsPopup popup = Shown<WeeklyRewardsPopup>();
            // The close button is hidden until today's reward is claimed.
            Assert.False(popup.closeBtn.gameObject.activeSelf);
            var today = (WeeklyRewardCardContainer[])Get(popup, "cards");
            // The claim button lives on the first day's current card.
            var claim = (UIButtonDelegate)Get(Get(today[0], "claimableCard"), "_btn");
            // A tap on a later day only tells when it comes.
            Click(((Component)Get(today[1], "futureCard")).gameObject);
            // No coins after tapping a future day, so that tap pays nothing.
            Assert.Equal(0f, UserPreferences.SoftCurrency);

            Click(claim.gameObject);
            // One second lets the rewards popup play out before the payout is checked.
            EngineLoop.RunFor(1f);
            Evt<string, VirtualGoodsPack>.Unregister("GameAnalytics.VirtualGoodsBonus", onReward);

            Assert.Equal(new[] { "dailyBonus_day1" }, rewards);
            // Day one pays its 500 coins, and the saved progress counts one completed day.
            Assert.Equal(500f, UserPreferences.SoftCurrency);
            Assert.Equal(1, WeeklyRewardsController.DaysCompletedForWeeklyReward);
            Assert.True(WeeklyRewardsController.DailyRewardHasBeenTaken);
            Assert.True(popup.closeBtn.gameObject.activeSelf);
            Assert.True(((Component)Get(today[0], "completedCard")).gameObject.activeSelf);
            Assert.True(((Component)Get(today[1], "futureCard")).gameObject.activeSelf);

            // Now the player may close it.
            Click(popup.closeBtn.gameObject);
            // One frame lets the closed popup leave CurrentPopups.
            EngineLoop.Tick();
            Assert.Null(Shown<WeeklyRewardsPopup>());
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        /// <summary>
        /// The icon is inactive while AutoAtlas is added and given an empty atlas list, so it wakes
        /// with that list set.
        /// </summary>
        static void Icon(GameObject icon)
        {
            icon.SetActive(false);
            icon.AddComponent<UISprite>();
            icon.AddComponent<AutoAtlas>().atlases = new UIAtlas[0];
            icon.SetActive(true);
        }

        /// <summary>
        /// Reads a field by name, public or not; GetField only finds fields declared on the runtime
        /// type or public ones inherited from a base.
        /// </summary>
        static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }
    }
}

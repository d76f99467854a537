/*
 * Drives the daily and weekly shooting range challenge screen. Each enable clears the cached
 * missions and calls Refresh, which either fills the UI from both missions or shows a state panel
 * (offline, signed out, version check, update needed, loading) and starts GetMissionsFromDBb. That
 * coroutine waits for Firebase sign-in and server sync, reads the day's and week's mission keys,
 * matches them against the available missions and calls Refresh again. Tries for each mode live in
 * UserPreferences: a started mission spends one, and hard currency refills them to the maximum.
 * The static SelectedMode, SelectedMission and Playtest carry the choice into the mission that is
 * loaded, and a toggle switches the leaderboards between global and Facebook friends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Firebase.Database;
using Galnovia;
using Gun.FirebaseManagment;
using Gun.Map;
using Gun.SimpleComponents;

namespace Gun.GameModes.ShootingRange
{
    public class PlayShootingRangeScreen : MonoBehaviour
    {
      
        
        /// <summary>
        /// Filled from the db by key; Refresh treats both being non-null as ready. Both are cleared
        /// on each enable and when the server day changes, so the day's missions are fetched again.
        /// </summary>
        private ShootingRangeMissionScene dailyMission = null;
        private ShootingRangeMissionScene weeklyMission = null;

        /// <summary>
        /// OnEnable sets playtest back to dailyChallenge; everywhere else on this screen, any mode
        /// that is not dailyChallenge is handled as weekly.
        /// </summary>
        public enum Modes
        {
            dailyChallenge,
            weeklyChallenge,
            playtest,
        };
        /// <summary>
        /// Static, so the chosen mode survives disabling the screen and loading a mission; it
        /// defaults to dailyChallenge, the first member.
        /// </summary>
        public static Modes SelectedMode { get; private set; }

        /// <summary>
        /// The db returns only a key; this list is searched by UniqueKey to turn that key into a
        /// mission.
        /// </summary>
        public List<ShootingRangeMissionScene> availableMissions
        {
            get { return PersistentAssets.instance.allWorldsMissions.ShootingRangeMissions; }
        }

        public AnimationClip animationClip;

        public ShootingRangeLeaderboardView dailyLeaderboard;
        public ShootingRangeLeaderboardView weeklyLeaderboard;

        public UIButtonDelegate playButton;
        public UIButtonDelegate addFriendButtonDelegate;
        public UIButtonDelegate connectToFacebookButton;
        public UIButtonDelegate selectDailyButton;
        public UIButtonDelegate selectWeeklyButton;
        public UIButtonDelegate buyMoreTriesButton;
        public UIButtonDelegate inviteFriendsButton;
        public UIButtonDelegate noInviteButton;

        public UILabel triesLabel;
        public UILabel moreTriesPriceLabel;
        public UISprite dailyShootingRangeIcon;
        public UISprite weeklyShootingRangeIcon;
        public UILabel dailyTimer;
        public UILabel weeklyTimer;
        public UILabel dailyLevelName;
        public UILabel weeklyLevelName;
        public UILabel playButtonName;

        public GameObject dailyActiveButton;
        public GameObject dailyInactiveButton;
        public GameObject weeklyActiveButton;
        public GameObject weeklyInactiveButton;
        public GameObject addFriendButton;

        public AlphaIntro playButtonEnabler;
        public AlphaIntro mainPanelEnabler;
        public AlphaIntro dailyLevelPanelEnabler;
        public AlphaIntro weeklyLevelPanelEnabler;
        public AlphaIntro dailyLeaderboardPanelEnabler;
        public AlphaIntro weeklyLeaderboardPanelEnabler;
        public AlphaIntro leaderboardToggleEnabler;
        public AlphaIntro triesAmountPanelEnabler;
        public AlphaIntro outOfTriesAmountPanelEnabler;
        public AlphaIntro notSignedInPanelEnabler;
        public AlphaIntro notConnectedPanelEnabler;
        public AlphaIntro initializingPanelEnabler;
        public AlphaIntro updateRequiredPanelEnabler;
        public AlphaIntro IOSNotConnectedPanelEnabler;

        public UIProgressBar downloadProgresBar;
        public UIWidget downloadProgressBarWidget;

        public CustomToggle globalFriendsToggle;

        /// <summary>
        /// Set while GetMissionsFromDBb runs, so Refresh calls made in the meantime (from waits or
        /// from resuming) don't start a second fetch.
        /// </summary>
        bool isGettingMissionsFromDb = false;
        bool isDownloadingBundledMission = false;

        /// <summary>
        /// Stored unencrypted under HasInvitedFriends and false by default; both buttons of the
        /// invite prompt set it.
        /// </summary>
        public bool HasInvitedFriends
        {
            get
            {
                return PersistentData.GetBool("HasInvitedFriends", false, PersistentData.StartTrackMode.notEncrypted);
            }
            set
            {
                PersistentData.SetBool("HasInvitedFriends", true, false);
            }
        }

        /// <summary>
        /// Static so the loaded mission can read it; set by Refresh, the mode buttons, StartMission
        /// and StartPlaytest.
        /// </summary>
        public static ShootingRangeMissionScene SelectedMission { get; private set; }
        /// <summary>
        /// True only after StartPlaytest, until StartMission clears it.
        /// </summary>
        public static bool Playtest { get; private set; }

        /// <summary>
        /// Needs no instance of the screen: it sets the static state and loads the mission straight
        /// away, spends no try and leaves SelectedMode as it is.
        /// </summary>
        public static void StartPlaytest(ShootingRangeMissionScene testMission)
        {
            Playtest = true;
            SelectedMission = testMission;
            
            MissionView.PlayMission(testMission.mission, testMission.set, false, true);
        }

        /// <summary>
        /// Off Android, the iOS panel replaces notConnectedPanelEnabler, so every later show or
        /// hide of the not-connected state, including in ShowNotSignedInPanel, uses it. The toggle
        /// starts on the leaderboard last seen. The Facebook-to-Firebase linking event is
        /// registered here and unregistered in OnDestroy.
        /// </summary>
        private void Awake()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                notConnectedPanelEnabler = IOSNotConnectedPanelEnabler;
            }
            selectDailyButton.onClickHandler = OnSelectDailyButtonClicked;
            selectWeeklyButton.onClickHandler = OnSelectWeeklyButtonClicked;
            addFriendButtonDelegate.onClickHandler = OnInviteFriendButtonClicked;
            connectToFacebookButton.onClickHandler = OnConnectToFacebookButtonClicked;
            buyMoreTriesButton.onClickHandler = OnBuyMoreTriesButtonButtonClicked;
            playButton.onClickHandler = OnPlayButtonClicked;
            inviteFriendsButton.onClickHandler = OnFirstInviteFriendsButtonClicked;
            noInviteButton.onClickHandler = OnNoInviteButtonClicked;
            
            globalFriendsToggle.OnFirstButtonActive = OnShowGlobalToggle;
            globalFriendsToggle.OnSecondButtonActive = OnShowFriendsToggle;
            globalFriendsToggle.Value = UserPreferences.WasLastSeenGlobalLeaderboard;

            EvtBase<EvtDelegate<bool>>.Register("FacebookManager_firebaseLinking", OnFacebookLinkingToFirebaseFinished);
        }

        public void OnDestroy()
        {
            EvtBase<EvtDelegate<bool>>.Unregister("FacebookManager_firebaseLinking", OnFacebookLinkingToFirebaseFinished);
        }

		void OnEnable()
        {
            // Coroutines stop when the object is disabled, so an interrupted fetch would leave
            // isGettingMissionsFromDb set and block every later fetch; clearing it here lets
            // Refresh start a new one. A leftover playtest mode becomes daily so
            // GetSelectedMission returns a mission.
            dailyMission = weeklyMission = null;
            isGettingMissionsFromDb = false;

            if (SelectedMode == Modes.playtest)
            {
                SelectedMode = Modes.dailyChallenge;
            }

            FacebookManager.Instance.GetFriends();
            Refresh();
        }

        /// <summary>
        /// On return from the background, Refresh reruns the connection, version and mission
        /// checks, since these can change while paused.
        /// </summary>
        void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                Refresh();
            }
        }

        /// <summary>
        /// With both missions known, it fills the level names, tries, leaderboard and play label
        /// and starts the timer and day-change coroutines. Otherwise it shows the state panel and
        /// starts the fetch, which calls back into Refresh when done.
        /// </summary>
        void Refresh()
        {
            // If we have retrieved the records from the db
            if (dailyMission != null && weeklyMission != null)
            {
                // These steps read dailyMission or weeklyMission, which is why they run only on
                // the path where both are set.
                SetPlayButtonName();
                StartCoroutine(RefreshTimers());
                StartCoroutine(RefreshAtTheEndOfTheDay());
                SelectedMission = GetSelectedMission();
                dailyLevelName.text = dailyMission.mission.LocalizedName;
                weeklyLevelName.text = weeklyMission.mission.LocalizedName;
                RefreshTriesPanel();
                RefreshVisibilityOfPanels();
                RefreshLeaderboard();
                return;
            }

            RefreshVisibilityOfPanels();

            // Try to retrieve records from the db
            StartCoroutine(GetMissionsFromDBb());
        }

        /// <summary>
        /// Shows the selected mode's leaderboard, reset with the selected mission's score format,
        /// and hides the other one. SelectedMission must already match the mode, as Refresh and the
        /// mode buttons ensure beforehand.
        /// </summary>
        private void RefreshLeaderboard()
        {
            SetPlayButtonName();

            if (SelectedMode == Modes.dailyChallenge)
            {
                dailyLeaderboardPanelEnabler.gameObject.SetActive(true);
                dailyLeaderboard.ResetView(SelectedMission.ScoreFormatting);
                weeklyLeaderboardPanelEnabler.Hide();
            }
            else
            {
                weeklyLeaderboardPanelEnabler.gameObject.SetActive(true);
                weeklyLeaderboard.ResetView(SelectedMission.ScoreFormatting);
                dailyLeaderboardPanelEnabler.Hide();
            }
        }

        private void RefreshTriesPanel()
        {
            // The label reads left / maximum; for example, with two of three daily tries left it
            // shows 2 / 3.
            moreTriesPriceLabel.text = UserPreferences.ShootingRangeMoreTriesPrice.ToString();

            int triesLeft;
            if (SelectedMode == Modes.dailyChallenge)
            {
                triesLabel.text = UserPreferences.ShootingRangeTriesLeftDaily + " / " + UserPreferences.ShootingRangeMaxTries;
                triesLeft = UserPreferences.ShootingRangeTriesLeftDaily;
                if (UserPreferences.ShootingRangeTriesLeftDaily > 0)
                {
                    triesAmountPanelEnabler.gameObject.SetActive(true);
                    outOfTriesAmountPanelEnabler.Hide();
                    playButtonEnabler.gameObject.SetActive(true);
                }
                else
                {
                    outOfTriesAmountPanelEnabler.gameObject.SetActive(true);
                    triesAmountPanelEnabler.Hide();
                    playButtonEnabler.Hide();
                }
            }
            else
            {
                triesLabel.text = UserPreferences.ShootingRangeTriesLeftWeekly + " / " + UserPreferences.ShootingRangeMaxTries;
                triesLeft = UserPreferences.ShootingRangeTriesLeftWeekly;
            }

            // For either mode, a count above 0 shows the tries panel and the play button; 0 or
            // less hides both and shows the out-of-tries panel.
            if (triesLeft > 0)
            {
                triesAmountPanelEnabler.gameObject.SetActive(true);
                outOfTriesAmountPanelEnabler.Hide();
                playButtonEnabler.gameObject.SetActive(true);
            }
            else
            {
                outOfTriesAmountPanelEnabler.gameObject.SetActive(true);
                triesAmountPanelEnabler.Hide();
                playButtonEnabler.Hide();
            }
        }

        /// <summary>
        /// Shows the one panel that fits the state, in this order: no internet, not signed in to
        /// Firebase, version not checked yet, not the latest version, missions not fetched yet; the
        /// main panel otherwise. Each waiting state starts the coroutine that refreshes once it
        /// changes; the missions' fetch refreshes by itself.
        /// </summary>
        private void RefreshVisibilityOfPanels()
        {
            FirebaseManager firebase = FirebaseManager.Instance;
            AlphaIntro statePanel = null;
            IEnumerator waitForChange = null;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                statePanel = notConnectedPanelEnabler;
                waitForChange = WaitForInternetConnection();
            }
            else if (firebase == null || !firebase.IsSignedIn)
            {
                statePanel = notSignedInPanelEnabler;
                waitForChange = WaitForFirebaseConnection();
            }
            else if (!firebase.VersionChecked)
            {
                statePanel = initializingPanelEnabler;
                waitForChange = WaitForVersionToBeChecked();
            }
            else if (!firebase.IsLatestVersion)
            {
                statePanel = updateRequiredPanelEnabler;
                waitForChange = WaitForLastestVersionToBeInstalled();
            }
            else if (dailyMission == null || weeklyMission == null)
            {
                statePanel = initializingPanelEnabler;
            }

            // No state applies: every state panel is cleared and the main panel, the leaderboard
            // toggle and the selected mode's level panel are shown.
            if (statePanel == null)
            {
                notSignedInPanelEnabler.Hide();
                notConnectedPanelEnabler.Hide();
                initializingPanelEnabler.Hide();
                updateRequiredPanelEnabler.Hide();
                mainPanelEnabler.gameObject.SetActive(true);
                leaderboardToggleEnabler.gameObject.SetActive(true);
                (SelectedMode == Modes.dailyChallenge ? dailyLevelPanelEnabler : weeklyLevelPanelEnabler).gameObject.SetActive(true);
                return;
            }

            // Everything else goes as on the not-signed-in panel, and the state's own panel takes
            // its place.
            ShowNotSignedInPanel();
            if (statePanel != notSignedInPanelEnabler)
            {
                notSignedInPanelEnabler.Hide();
                statePanel.gameObject.SetActive(true);
            }
            // Each wait coroutine ends with Refresh, which checks the states again from the top. A
            // player who was offline and reconnects while signed out moves on to the not-signed-in
            // panel and its own wait.
            if (waitForChange != null)
            {
                StartCoroutine(waitForChange);
            }
        }

        private void OnPlayButtonClicked()
        {
            // A CheckProgress value above -1 is taken as a bundle download in progress. The popup
            // shows it as a percent, so 0.456 reads 46%, and no mission starts.
            if (AssetBundles.AssetBundleManager.CheckProgress() > -1)
            {
                PopupLoader.PopupDelegate<ConfirmMonit> showDownload = delegate (ConfirmMonit confirmMonit)
                    {
                        string stringPerc = Mathf.RoundToInt(AssetBundles.AssetBundleManager.CheckProgress()*100) + "%";
                        confirmMonit.Show(Localization.Get("downloadInProgressHeader"), string.Format(Localization.Get("downloadInProgressDsc"), stringPerc), Localization.Get("okbutton"), false);
                        confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
                    };
                PopupLoader.Instance.GetPopup<ConfirmMonit>(showDownload);
                return;
            }

            // Start a mission from the DB if possible. The button is disabled otherwise.
            if ((SelectedMode == Modes.dailyChallenge && UserPreferences.ShootingRangeTriesLeftDaily > 0) || (SelectedMode == Modes.weeklyChallenge && UserPreferences.ShootingRangeTriesLeftWeekly > 0))
            {
                // Tries were checked for the selected mode, and that same mode picks the mission.
                ShootingRangeMissionScene shootingRange = SelectedMode == Modes.dailyChallenge ? dailyMission : weeklyMission;

                if (shootingRange.mission.missionSet.IsBundled)
                {
                    // A bundled scene that is not yet cached is downloaded first and the mission
                    // starts from the download callback; otherwise it starts now.
                    if (!AssetBundles.AssetBundleManager.IsBundleCached(shootingRange.sceneName.ToLower()))
                    {
                        // The mode is taken at click time, so a mode switch during the download
                        // still starts the mode that was chosen.
                        Modes modeAtClick = SelectedMode;
                        BundleDownloadManager.Instance.PreloadScene(shootingRange.mission,
                               delegate
                               {
                                   ConfirmStartMissionAfterDownload(shootingRange, modeAtClick);
                               });
                        DownloadProgressBar.StartDownload();
                    }
                    else
                    {
                        StartMission(shootingRange, SelectedMode);
                    }
                }
                else
                {
                    StartMission(shootingRange, SelectedMode);
                }
            }
        }

        /// <summary>
        /// Runs when PreloadScene finishes and passes straight on to StartMission, which spends the
        /// try for the mode it is given.
        /// </summary>
        private void ConfirmStartMissionAfterDownload(ShootingRangeMissionScene shootingRange, Modes selectedMode)
        {
            StartMission(shootingRange, selectedMode);
        }

        /// <summary>
        /// Labels the play button "download" when the selected mission's scene is bundled and not
        /// yet cached, matching what OnPlayButtonClicked will do; the selected mode's mission must
        /// already be fetched.
        /// </summary>
        private void SetPlayButtonName()
        {
            ShootingRangeMissionScene shootingRange = (SelectedMode == Modes.dailyChallenge ? dailyMission : weeklyMission);

            if (shootingRange.mission.missionSet.IsBundled)
            {
                if (AssetBundles.AssetBundleManager.IsBundleCached(shootingRange.mission.SceneName.ToLower()))
                {
                    playButtonName.text = Localization.Get("mainPlay");
                }
                else
                {
                    playButtonName.text = Localization.Get("download");
                }
            }
            else
            {
                playButtonName.text = Localization.Get("mainPlay");
            }
        }

        private void StartMission(ShootingRangeMissionScene shootingRange, Modes selectedMode)
        {
            // Set before the load, as StartPlaytest does, so the mission reads its mode and scene.
            Playtest = false;
            SelectedMode = selectedMode;
            SelectedMission = shootingRange;

            // A try is spent only when the mission load really starts.
            if (MissionView.PlayMission(shootingRange.mission, shootingRange.set, false, true))
            {
                // The try comes off the count of the mode passed in: a daily start with 3 left
                // leaves 2, and the panel then reads 2 / max.
                if (selectedMode == Modes.dailyChallenge)
                {
                    UserPreferences.ShootingRangeTriesLeftDaily--;
                }
                else
                {
                    UserPreferences.ShootingRangeTriesLeftWeekly--;
                }
                RefreshTriesPanel();
            }
        }

        /// <summary>
        /// For inviteFriendsButton, an invite that is not cancelled shows the bonus popup, sets
        /// HasInvitedFriends and refreshes; a cancelled invite changes nothing.
        /// </summary>
        private void OnFirstInviteFriendsButtonClicked()
        {
            FacebookManager.Instance.InviteFriend(delegate(IAppInviteResult result)
            {
                if (!result.Cancelled)
                {
                    PopupLoader.PopupDelegate<CurrencyBonusPopup> showFriendInvite = delegate(CurrencyBonusPopup currencyBonusPopup)
                    {
                        currencyBonusPopup.Show(1, false, Localization.Get("friendInviteHeader"), Localization.Get("friendInviteDesc"));
                    };
                    PopupLoader.Instance.GetPopup<CurrencyBonusPopup>(showFriendInvite);
                    HasInvitedFriends = true;
                    Refresh();
                }
            });
        }

        /// <summary>
        /// Signs in to Facebook first when needed, and then invites from the sign-in callback.
        /// </summary>
        private void OnInviteFriendButtonClicked()
        {
            if (!FB.IsLoggedIn)
            {
                FacebookManager.Instance.SignIn(delegate()
                {
                    FacebookInviteFriend();
                });
            }
            else
            {
                FacebookInviteFriend();
            }
        }

        /// <summary>
        /// The analytics event is sent once the invite dialog reports back; the result itself is
        /// not read.
        /// </summary>
        private void FacebookInviteFriend()
        {
                FacebookManager.Instance.InviteFriend(delegate(IAppInviteResult result)
                    {
                        Evt<string>.Dispatch("GameAnalytics.InvitesSent", "FACEBOOK");
                    });
        }

        /// <summary>
        /// Declining also sets HasInvitedFriends, so either choice on the prompt counts as an
        /// answer.
        /// </summary>
        private void OnNoInviteButtonClicked()
        {
            HasInvitedFriends = true;
            Refresh();
        }

        /// <summary>
        /// Platform social sign-in comes first. When it succeeds, Facebook sign-in follows with no
        /// callback; when it fails, a popup names the service the player must sign in to.
        /// </summary>
        private void OnConnectToFacebookButtonClicked()
        {
            // Login to social
            SocialManager.SignIn(silentMode: false, onSocialSignIn: delegate(bool signed)
                {
                    if (signed)
                    {
                            FacebookManager.Instance.SignIn(null);
                    }
                    else
                    {
                        PopupLoader.PopupDelegate<ConfirmMonit> showConfirmMonit = delegate (ConfirmMonit confirmMonit)
                            {
                                // The service name depends on the platform: Google Play Games on
                                // Android and Game Center on any other.
                                confirmMonit.Show(String.Format(Localization.Get("youNeedToSignInToSocialHeader"), Application.platform != RuntimePlatform.Android ? "Game Center" : "Google Play Games"), string.Format(Localization.Get("youNeedToSignInToSocialDesc"), Application.platform != RuntimePlatform.Android ? "Game Center" : "Google Play Games"), true); 
                            };
                        PopupLoader.Instance.GetPopup<ConfirmMonit>(showConfirmMonit);
                    }
                });
        }

        /// <summary>
        /// Acts only when the selected mode has no tries left. It buys at once if hard currency
        /// covers the price; otherwise it opens a purchase popup for that price, whose callback
        /// calls BuyMoreTries again.
        /// </summary>
        private void OnBuyMoreTriesButtonButtonClicked()
        {
            if ((SelectedMode == Modes.dailyChallenge && UserPreferences.ShootingRangeTriesLeftDaily <= 0) || (SelectedMode == Modes.weeklyChallenge && UserPreferences.ShootingRangeTriesLeftWeekly <= 0))
            {
                if (!BuyMoreTries())
                {
                    PopupLoader.PopupDelegate<PurchasePopup> showConfirmPurchase = delegate(PurchasePopup popup)
                    {
                        popup.Show(UserPreferences.ShootingRangeMoreTriesPrice, false, "BUY_MORE_SHOOTING_RANGE_TRIES", delegate()
                            {
                                BuyMoreTries();
                            });
                    };
                    PopupLoader.Instance.GetPopup<PurchasePopup>(showConfirmPurchase);
                }
            }
        }

        /// <summary>
        /// Spends the price and refills the selected mode to the maximum instead of adding to it:
        /// with a price of 5, 12 hard currency and 0 of 3 tries, it leaves 7 currency and 3 / 3.
        /// With too little currency it changes nothing and returns false.
        /// </summary>
        private bool BuyMoreTries()
        {
            if (UserPreferences.HardCurrency >= UserPreferences.ShootingRangeMoreTriesPrice)
            {
                UserPreferences.HardCurrency -= UserPreferences.ShootingRangeMoreTriesPrice;

                if (SelectedMode == Modes.dailyChallenge)
                {
                    UserPreferences.ShootingRangeTriesLeftDaily = UserPreferences.ShootingRangeMaxTries;
                    Evt<bool, int, int, string>.Dispatch("GameAnalytics.ShoootingRangeTrialsBought", false, UserPreferences.ShootingRangeMoreTriesPrice, UserPreferences.ShootingRangeMaxTries, "DAILY");
                }
                else
                {
                    UserPreferences.ShootingRangeTriesLeftWeekly = UserPreferences.ShootingRangeMaxTries;
                    Evt<bool, int, int, string>.Dispatch("GameAnalytics.ShoootingRangeTrialsBought", false, UserPreferences.ShootingRangeMoreTriesPrice, UserPreferences.ShootingRangeMaxTries, "WEEKLY");
                }
                RefreshTriesPanel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing if daily is already selected. Otherwise it switches the mode and mission,
        /// updates the icon, tries, level panel and leaderboard (which also renames the play
        /// button) and swaps the active and inactive button objects. It doesn't call Refresh, and
        /// dailyMission must already be fetched.
        /// </summary>
        private void OnSelectDailyButtonClicked()
        {
            if (SelectedMode != Modes.dailyChallenge)
            {
                SelectedMode = Modes.dailyChallenge;
                SelectedMission = dailyMission;
                dailyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;
                RefreshTriesPanel();
                dailyLevelPanelEnabler.gameObject.SetActive(true);
                weeklyLevelPanelEnabler.Hide();
                RefreshLeaderboard();
                dailyInactiveButton.SetActive(true);
                dailyActiveButton.SetActive(false);
                weeklyActiveButton.SetActive(true);
                weeklyInactiveButton.SetActive(false);
            }
            
        }

        /// <summary>
        /// Mirrors the daily handler, using the weekly mission and objects.
        /// </summary>
        private void OnSelectWeeklyButtonClicked()
        {
            if (SelectedMode != Modes.weeklyChallenge)
            {
                SelectedMode = Modes.weeklyChallenge;
                SelectedMission = weeklyMission;
                weeklyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;
                RefreshTriesPanel();
                weeklyLevelPanelEnabler.gameObject.SetActive(true);
                RefreshLeaderboard();
                dailyLevelPanelEnabler.Hide();
                dailyInactiveButton.SetActive(false);
                dailyActiveButton.SetActive(true);
                weeklyActiveButton.SetActive(false);
                weeklyInactiveButton.SetActive(true);
            }

        }

        /// <summary>
        /// The day's mission is keyed by the server's UTC date, so its day ends at the next UTC
        /// midnight of the server time.
        /// </summary>
        private string TimeUntilEndOfDay()
        {
            // Unsynced, the label shows NO CONNECTION. At 21:30:15 server time the next midnight
            // is 2:29:45 away, shown as 02:29:45.
            if (!DailyChallengeController.isSync)
            {
                return "NO CONNECTION";
            }
            DateTime now = FirebaseManager.Instance.Db.GetServerTime();
            return FormatTime(now.Date.AddDays(1) - now);
        }

        /// <summary>
        /// The week's key is the year and the week starting on Monday, so it changes at the next
        /// Monday's midnight, or at New Year's if that comes first.
        /// </summary>
        private string TimeUntilEndOfWeek()
        {
            // Unsynced, the weekly label is left blank.
            if (!DailyChallengeController.isSync)
            {
                return "";
            }
            DateTime now = FirebaseManager.Instance.Db.GetServerTime();
            // (DayOfWeek + 6) % 7 counts the days since Monday (0 for Monday, 6 for Sunday), so
            // the next Monday is 7 minus that away. From Wednesday 10:00 that gives Monday 00:00,
            // 110 hours later, shown as 110:00:00.
            DateTime endOfWeek = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7);
            // When the week runs into January, New Year's midnight comes before that Monday and is
            // used instead.
            DateTime newYear = new DateTime(now.Year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return FormatTime((newYear < endOfWeek ? newYear : endOfWeek) - now);
        }

        private string FormatTime(TimeSpan time)
        {
            // Whole days count in the hours, so the week's 1 day 2 h shows as 26:00:00.
            return ((int)time.TotalHours).ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
        }

        

        /// <summary>
        /// Hides every other panel and shows the not-signed-in one; RefreshVisibilityOfPanels uses
        /// it as the base for every state panel.
        /// </summary>
        private void ShowNotSignedInPanel()
        {
            playButtonEnabler.Hide();
            mainPanelEnabler.Hide();
            dailyLevelPanelEnabler.Hide();
            weeklyLevelPanelEnabler.Hide();
            dailyLeaderboardPanelEnabler.Hide();
            weeklyLeaderboardPanelEnabler.Hide();
            leaderboardToggleEnabler.Hide();
            triesAmountPanelEnabler.Hide();
            outOfTriesAmountPanelEnabler.Hide();
            notConnectedPanelEnabler.Hide();
            initializingPanelEnabler.Hide();
            updateRequiredPanelEnabler.Hide();
            notSignedInPanelEnabler.gameObject.SetActive(true);
        }

        void OnFacebookLinkingToFirebaseFinished(bool success)
        {
            // Only a failed linking does anything here; on success the screen is left as it is.
            if (!success)
            {
                // Go back to the world view
                UIMap.Show("worldView");
            }
        }

        /// <summary>
        /// Runs until the object is disabled or destroyed, updating each label four times a second,
        /// and only while that label is active in the hierarchy.
        /// </summary>
        IEnumerator RefreshTimers()
        {
            const float refreshTime = 0.25f;
            while (true)
            {
                if (dailyTimer.gameObject.activeInHierarchy)
                {
                    dailyTimer.text = TimeUntilEndOfDay();
                }
                if (weeklyTimer.gameObject.activeInHierarchy)
                {
                    weeklyTimer.text = TimeUntilEndOfWeek();
                }
                yield return new WaitForSeconds(refreshTime);
            }
        }

        /// <summary>
        /// Each wait coroutine polls its condition every frame and then calls Refresh, which picks
        /// the next panel.
        /// </summary>
        IEnumerator WaitForInternetConnection()
        {
            yield return new WaitUntil(() => Application.internetReachability != NetworkReachability.NotReachable);
            Refresh();
        }

        IEnumerator WaitForLastestVersionToBeInstalled()
        {
            // This wait and the version-check wait also end if the FirebaseManager instance is
            // gone; the Refresh that follows then finds it null and shows the not-signed-in panel.
            yield return new WaitUntil(() => FirebaseManager.Instance == null || FirebaseManager.Instance.IsLatestVersion);
            Refresh();
        }

        IEnumerator WaitForVersionToBeChecked()
        {
            yield return new WaitUntil(() => FirebaseManager.Instance == null || FirebaseManager.Instance.VersionChecked);
            Refresh();
        }

        IEnumerator WaitForSigningDone()
        {
            yield return new WaitUntil(() => !FacebookManager.Instance.IsSigningIn);
            Refresh();
        }

        IEnumerator WaitForFacebookSignOut()
        {
            yield return new WaitUntil(() => !FB.IsLoggedIn);
            Refresh();
        }

        IEnumerator WaitForFriendsUpdate()
        {
            yield return new WaitUntil(() => FacebookManager.Instance.FriendsUpdated);
            Refresh();
        }

        IEnumerator WaitForFirebaseConnection()
        {
            yield return new WaitUntil(() => FirebaseManager.Instance != null && FirebaseManager.Instance.IsSignedIn);
            Refresh();
        }

        IEnumerator GetMissionsFromDBb()
        {
            // One fetch at a time; OnEnable clears the flag with the missions.
            if (isGettingMissionsFromDb)
            {
                yield break;
            }
            isGettingMissionsFromDb = true;

            // The map keys are the server day and week, and the db needs a signed-in user.
            yield return new WaitUntil(() => FirebaseManager.Instance != null && FirebaseManager.Instance.IsSignedIn && DailyChallengeController.isSync);
            // Daily is fetched before weekly, and each step yields until its db callback has
            // fired.
            yield return StartCoroutine(GetDailyMissionFromDb());
            yield return StartCoroutine(GetWeeklyMissionFromDb());

            isGettingMissionsFromDb = false;
            // If a key matched no mission, that field stays null and no Refresh runs here, so the
            // initializing panel stays up until the next Refresh.
            if (dailyMission != null && weeklyMission != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Once the server's day (whose key picks the missions) has changed, the missions are
        /// fetched again, as on enabling.
        /// </summary>
        IEnumerator RefreshAtTheEndOfTheDay()
        {
            // Started by each Refresh that has both missions. The day string is compared every
            // frame, and a change clears both missions so that Refresh fetches the new ones.
            string today = FirebaseManager.Instance.Db.GetServerDay();
            yield return new WaitUntil(() => FirebaseManager.Instance.Db.GetServerDay() != today);
            dailyMission = weeklyMission = null;
            Refresh();
        }

        /// <summary>
        /// The db holds the mission's UniqueKey (scene_checkpoint) under the server day.
        /// </summary>
        IEnumerator GetDailyMissionFromDb()
        {
            // received is set from the db callback; Find returns null when no mission's UniqueKey
            // equals the id.
            bool received = false;
            FirebaseManager.Instance.Db.GetDailyMap(missionId =>
            {
                dailyMission = availableMissions.Find(m => m.UniqueKey == missionId);
                received = true;
            });
            yield return new WaitUntil(() => received);
        }

        IEnumerator GetWeeklyMissionFromDb()
        {
            bool received = false;
            FirebaseManager.Instance.Db.GetWeeklyMap(missionId =>
            {
                weeklyMission = availableMissions.Find(m => m.UniqueKey == missionId);
                received = true;
            });
            yield return new WaitUntil(() => received);
        }

        /// <summary>
        /// playtest has no mission of its own on this screen, so it gets null.
        /// </summary>
        private ShootingRangeMissionScene GetSelectedMission()
        {
            if (SelectedMode == Modes.dailyChallenge)
            {
                return dailyMission;
            }
            
            if (SelectedMode == Modes.weeklyChallenge)
            {
                return weeklyMission;
            }

            return null;
        }

        public void OnShowGlobalToggle()
        {

            SetGlobalLeaderboard();
        }

        /// <summary>
        /// When not logged in, OnShowFriendsSignIn is passed as the sign-in callback and is also
        /// registered for the sign-in-failed event, so it runs whichever way the sign-in ends.
        /// </summary>
        public void OnShowFriendsToggle( )
        {
            if (FB.IsLoggedIn)
            {
                SetFriendsLeaderboard();
            }
            else
            {
                FacebookManager.Instance.SignIn(OnShowFriendsSignIn);
                EvtBase<EvtDelegate>.Register("facebookManager.facebooksigninfailed", OnShowFriendsSignIn);
            }
        }

        /// <summary>
        /// Both leaderboards switch together and the choice is saved for Awake to restore; Refresh
        /// then resets the leaderboard view once the missions are known.
        /// </summary>
        private void SetFriendsLeaderboard()
        {
            dailyLeaderboard.ShowFriends = true;
            weeklyLeaderboard.ShowFriends = true;
            addFriendButton.SetActive(true);
            UserPreferences.WasLastSeenGlobalLeaderboard = false;

            Refresh();
        }

        private void SetGlobalLeaderboard()
        {
            dailyLeaderboard.ShowFriends = false;
            weeklyLeaderboard.ShowFriends = false;
            addFriendButton.SetActive(false);
            UserPreferences.WasLastSeenGlobalLeaderboard = true;

            Refresh();
        }

        /// <summary>
        /// Unregisters first, so the failure listener is removed on either outcome. Without a
        /// login, the toggle goes back to its first, global button, the value Awake uses for the
        /// global leaderboard.
        /// </summary>
        private void OnShowFriendsSignIn()
        {
            EvtBase<EvtDelegate>.Unregister("facebookManager.facebooksigninfailed", OnShowFriendsSignIn);
            if (FB.IsLoggedIn)
            {
                SetFriendsLeaderboard();
            }
            else
            {
                globalFriendsToggle.Value = true;
            }
        }
    }
}

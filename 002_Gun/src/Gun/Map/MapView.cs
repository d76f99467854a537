/*
 * Drives the world map screen: it picks which world to show, shows that world's map, lock screen
 * or briefing, and sends each mission-type button to a handler that sets the shared CurrentSet and
 * CurrentMission and opens the briefing panel. Awake resolves CurrentWorld from
 * MissionView.LastMissionPlayed or from the first set that is not Completed, then wires the arrow
 * buttons and the event listener. Start, a coroutine, sets up the type buttons and unlocks spec
 * ops, then after end-of-frame waits builds the view through CreateMissionSetView.
 * CreateMissionSetView is the central rebuild: it stores the set, checks the lock screen, updates
 * progress, dispatches the spec-op notification, shows the briefing and refreshes buttons, icon
 * and background. NextWorld and PreviousWorld step the clamped CurrentWorld and carry the current
 * mission type into the new world.
 */
using System;
using System.Collections;
using System.IO;

using AssetBundles;

using Gun;
using Gun.Map;
using Gun.SimpleComponents;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityHelpers;


namespace Gun.Map {
    /// <summary>
    /// Script attached to the MapView GameObject, responsible for all the player's
    /// interations with the mission map.
    /// </summary>
    public class MapView : MonoBehaviour {
        /// <summary>
        /// Names the map's mission-type buttons; in the shown code only the ActiveButton property
        /// uses this type, while the button handling itself works with ChallengeMission.Type.
        /// </summary>
        public enum Buttons {
            primary,
            specOps,
            survival,
            boss,
            inactive,
            weaponTrial,
            sniper,
            shootingRange,
            all
        }

        /// <summary>
        /// Holds event names; CreateMissionSetView dispatches SPEC_OP_NOTIFICATION_LABEL_CHANGE
        /// with true or false depending on whether the current spec op is playable and within the
        /// equipped weapon power.
        /// </summary>
        public struct Events {
            public const string SPEC_OP_NOTIFICATION_LABEL_CHANGE = "ChallengeMissionSetSlot.specOpNotificationLabelChange";
        }

        public const int unlockPrimaryToEnterSpecops = 0;

        /// <summary>
        /// When a mission is completed its animated an have a different apparition animation on next screen.
        /// </summary>
        [NonSerialized]
        public static bool animateCompletedMission = false;

        [NonSerialized]
        public static bool animateSpecOpsUnlocked = false;

        /// <summary>
        /// Prefix of a Resources path, not a web address: LoadMapTexture and LoadLockScreenTexture
        /// append the set's texture name to it.
        /// </summary>
        static readonly string
            MAP_TEXTURES_URL = "Textures/worldMaps/";

        /// <summary>
        /// Receives the lock state, click callback, active highlight and boss icon for the
        /// mission-type buttons.
        /// </summary>
        [SerializeField]
        MapButtonsManager _MapButtonsManager;

        /// <summary>
        /// Gets the world map texture in LoadMapTexture and is slid into place by
        /// AnimateBackground.
        /// </summary>
        [SerializeField]
        UITexture backgroundMap;

        /// <summary>
        /// The primary, survival, sniper, boss and spec-ops handlers activate this panel before
        /// calling Show; CreateMissionSetView shows it first and activates it after.
        /// </summary>
        [SerializeField]
        BriefingPanel briefing;

        /// <summary>
        /// Optional; LockLockscreen checks it before handing it the set and a rebuild callback.
        /// </summary>
        [SerializeField]
        BundleDownloader downloadBundlesButton;

        /// <summary>
        /// While this object is active, InitializeMapButtons returns at once; CheckLockscreen logs
        /// an error and treats the world as playable when the reference is null.
        /// </summary>
        [SerializeField]
        GameObject lockScreen;

        /// <summary>
        /// Optional; when present it is shown for Locked or preview sets, and lockedWorldLabel gets
        /// matching text.
        /// </summary>
        [SerializeField]
        GameObject lockedWorldButton;

        [SerializeField]
        UILabel lockedWorldLabel;

        /// <summary>
        /// Hidden by LockLockscreen and shown again whenever CheckLockscreen finds the world
        /// playable.
        /// </summary>
        [SerializeField]
        GameObject
            leftPanelWithButtons;

        /// <summary>
        /// The progress widgets are optional: UpdateProgressBars skips any that is unassigned.
        /// </summary>
        [SerializeField]
        UIProgressBar missionsProgress;

        /// <summary>
        /// Fetched in Awake from the same GameObject; it may be null, which AnimateMapIcons allows
        /// for.
        /// </summary>
        MenuMapAnimations menuMapAnimations;

        /// <summary>
        /// The set on display; the Check handlers and InitializeMapButtons read it, and
        /// CreateMissionSetView replaces it together with CurrentSet.
        /// </summary>
        ChallengeMissionSet missionSet;

        [SerializeField]
        UILabel
            worldName;

        [SerializeField]
        UILabel WorldProgressPercentage;

        [SerializeField]
        UISprite WorldProgressRadial;

        /// <summary>
        /// Click handlers for both arrows are assigned in Awake; SetWorldChangeButtons hides
        /// whichever arrow would step past the first or last world.
        /// </summary>
        [SerializeField]
        UIButtonDelegate nextWorldButton;

        [SerializeField]
        UIButtonDelegate previousWorldButton;

        [SerializeField]
        UIProgressBar sniperProgress;

        [SerializeField]
        UIProgressBar specOpsProgress;

        [SerializeField]
        UILabel
            stageNumber;

        readonly Color activeButtonColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE);

        readonly Color activeButtonTextColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.MISSION_BAR_FRGD);

        readonly Color activeGlowColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.WHITE_GLOW_COLOR);

        readonly Color inactiveButtonColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.MISSION_BUTTON_LABEL);

        readonly Color inactiveButtonTextColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.MISSION_BUTTON_TEXT);

        readonly Color inactiveGlowColor = Color.black;

        /// <summary>
        /// The last mission type chosen by a Check handler. It is null until the first choice, so
        /// InitializeMapButtons opens the primary briefing the first time and replays the
        /// remembered type after that.
        /// </summary>
        Nullable<ChallengeMission.Type> currentButton;

        /// <summary>
        /// Set by Start so that OnEnable, which Unity calls before Start on the first activation,
        /// only rebuilds the view on later re-enables.
        /// </summary>
        bool started;

        /// <summary>
        /// The SPECOPS_INTRODUCTION keys are passed as the title and description keys to the story
        /// popup in CheckSpecOpsStory.
        /// </summary>
        private const string
            SHOWN_MAP_STORY_KEY = "shownMapStoryKey",
            SHOWN_MAP_TITLE_KEY = "missionMapTitleNarration",
            SHOWN_MAP_DESCRIPTION_KEY = "missionMapDescriptionNarration",
            SPECOPS_INTRODUCTION_TITLE_KEY = "specopsIntroductionTitleKey",
            SPECOPS_INTRODUCTION_DESCRIPTION_KEY = "specopsIntroductionDescriptionKey";

        /// <summary>
        /// Static, so it outlives this component; the Check handlers and CreateMissionSetView set
        /// it, and GetMissionToShowInNewWorld reads its missionType to pick the same kind of
        /// mission in another world.
        /// </summary>
        public static ChallengeMission
            CurrentMission {
            get;

            set;
        }

        /// <summary>
        /// Instance copy of the displayed set, assigned alongside missionSet; SetBossIcon reads its
        /// bossIconSpriteName.
        /// </summary>
        public ChallengeMissionSet
            CurrentSet {
            get;

            set;
        }

        private static int currentWorld;

        /// <summary>
        /// Clamps instead of throwing: with 5 sets, assigning 7 stores 4 and assigning -1 stores 0,
        /// each with a logged error, so NextWorld and PreviousWorld index inside the list. With an
        /// empty list any value is at least Count, so -1 is stored.
        /// </summary>
        public static int CurrentWorld {
            get {
                return currentWorld;
            }
            set {
                if (value >= AllSets.missionSets.Count) {
                    currentWorld = AllSets.missionSets.Count - 1;
                    Debug.LogError("Current world cannot be higher then the number of worlds! Setting highest value.");
                }
                else if (value < 0) {
                    currentWorld = 0;
                    Debug.LogError("Current world cannot be negative values! Setting lowest value.");
                }
                else {
                    currentWorld = value;
                }
            }
        }

        /// <summary>
        /// Indica se o mundo atual não é o mundo do usuário, neste caso, nada (exceto os botões de setas) deve ser habilitado.
        /// </summary>
        public static bool OverrideCurrentWorld;

        /// <summary>
        /// Read through PersistentAssets.instance on every access; missionSets is the ordered list
        /// of worlds that CurrentWorld indexes.
        /// </summary>
        public static AllChallengeMissions AllSets {
            get {
                return PersistentAssets.instance.allWorldsMissions;
            }
        }

        /// <summary>
        /// Assigned in Awake, so it refers to the most recently awakened view.
        /// </summary>
        public static MapView Instance {
            get;

            set;
        }

        public static Buttons ActiveButton {
            get;

            set;
        }

        /// <summary>
        /// Picks the world unless OverrideCurrentWorld is set; if it is, CurrentWorld keeps
        /// whatever another caller assigned. After a finished first boss it clears the last-played
        /// marker and jumps to the first set that is not Completed. After sniper PvP or shooting
        /// range it uses the set of MissionView.CurrentMission; otherwise it uses the last-played
        /// mission's set. With no last mission it opens the first set that is not Completed.
        /// </summary>
        void Awake() {
            Instance = this;
            if (!OverrideCurrentWorld) {
                if (MissionView.LastMissionPlayed != null) {
                    // Only the boss at index 0 counts, and the Count test keeps that index from
                    // throwing on a set with no boss.
                    if (MissionView.LastMissionPlayed.missionSet.boss.Count > 0 && MissionView.LastMissionPlayed.missionSet.boss[0] != null
                        && MissionView.LastMissionPlayed == MissionView.LastMissionPlayed.missionSet.boss[0] && MissionView.LastMissionPlayed.Finished) {
                        MissionView.LastMissionPlayed = null;
                        // i lives outside the loop so the check below can tell where the search
                        // stopped.
                        uint i = 0;
                        for (; i < AllSets.missionSets.Count; i++) {
                            if (!AllSets.missionSets[(int)i].Completed) {
                                CurrentMission = AllSets.missionSets[(int)i].missions[0];
                                CurrentWorld = (int)i;
                                break;
                            }
                        }

                        // With 4 sets: if set 1 is the first not Completed, i stays 1 and the
                        // choice holds; if every set is Completed, i ends at 4 and CurrentWorld
                        // becomes 3. A break at index 3 also lands here and keeps 3.
                        if (i >= AllSets.missionSets.Count - 1) {
                            CurrentWorld = AllSets.missionSets.Count - 1;
                        }
                    }
                    else if (MissionView.LastMissionPlayed.missionType == ChallengeMission.Type.pvp_sniper || MissionView.LastMissionPlayed.missionType == ChallengeMission.Type.shootingRange) {
                        //Quando joga sniper pvp ou shootingRange fica na página da última missão e preserva ela entrando em outra prova.
                        CurrentWorld = AllSets.missionSets.IndexOf(MissionView.CurrentMission.missionSet);
                    }
                    else {
                        // IndexOf gives -1 for a set missing from the list, which the CurrentWorld
                        // setter turns into 0 with a logged error.
                        CurrentWorld = AllSets.missionSets.IndexOf(MissionView.LastMissionPlayed.missionSet);
                    }
                }
                else {
                    // Same search as the finished-boss branch, but without setting CurrentMission.
                    uint i = 0;
                    for (; i < AllSets.missionSets.Count; i++) {
                        if (!AllSets.missionSets[(int)i].Completed) {
                            CurrentWorld = (int)i;
                            break;
                        }
                    }

                    if (i >= AllSets.missionSets.Count - 1) {
                        CurrentWorld = AllSets.missionSets.Count - 1;
                    }
                }
            }
            // missionSet must be assigned before SetWorldNameAndNumber, which reads its
            // localization key.
            missionSet = AllSets.missionSets[CurrentWorld];
            previousWorldButton.onClickHandler = PreviousWorld;
            nextWorldButton.onClickHandler = NextWorld;
            menuMapAnimations = GetComponent<MenuMapAnimations>();
            SetWorldChangeButtons();
            SetWorldNameAndNumber();
            // Listeners added here are removed in OnDestroy by the same event name and handler.
            RegisterListeners();
        }

        public void OnDestroy() {
            UnegisterListeners();
        }

        void RegisterListeners() {
            EvtBase<EvtDelegate>.Register("BriefingPanel.STARS_FOR_LAST_MISSION_RECEIVED", OnStarsForLastMissionReceived);
        }

        void UnegisterListeners() {
            EvtBase<EvtDelegate>.Unregister("BriefingPanel.STARS_FOR_LAST_MISSION_RECEIVED", OnStarsForLastMissionReceived);
        }

        /// <summary>
        /// Moves to the next world, then rebuilds it a second time with its current main mission,
        /// replacing the mission NextWorld carried over. On the last world the clamp keeps
        /// CurrentWorld in place, so the same world is rebuilt.
        /// </summary>
        void OnStarsForLastMissionReceived()
        {
            NextWorld();
            var set = MapView.AllSets.missionSets[MapView.CurrentWorld];
            CreateMissionSetView(set, set.GetCurrentMainMission());
        }

        /// <summary>
        /// With 3 worlds, index 0 shows only the next arrow, index 2 only the previous arrow, and
        /// index 1 both.
        /// </summary>
        void SetWorldChangeButtons() {
            if (CurrentWorld <= 0) {
                previousWorldButton.gameObject.SetActive(false);
                nextWorldButton.gameObject.SetActive(true);
            }
            else if (CurrentWorld >= AllSets.missionSets.Count - 1) {
                previousWorldButton.gameObject.SetActive(true);
                nextWorldButton.gameObject.SetActive(false);
            }
            else {
                previousWorldButton.gameObject.SetActive(true);
                nextWorldButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the lock state and click callback of each mission-type button, then reopens the
        /// briefing for the remembered type. It does nothing while the lock screen is up, so
        /// CheckLockscreen has to clear it first. Every lock flag except the weapon trial's applies
        /// only in the harbor world; elsewhere false is passed.
        /// </summary>
        void InitializeMapButtons() {
            if (lockScreen.activeSelf)
                return;

            // Once the tutorial has been passed, boss, survival and challenge are marked unlocked
            // each time this runs.
            if (TutorialManager.TutorialPassed()) {
                UserPreferences.BossUnlocked = true;
                UserPreferences.SurvivalUnlocked = true;
                UserPreferences.ChallengeUnlocked = true;
            }

            // The tutorial world skips the button animation.
            if (missionSet.world != ChallengeMissionSet.World.menu_tutorial) {
                _MapButtonsManager.SetButtonsAnimated();
            }

            // survivalLocked (set has no missions) locks the primary button and bossLocked
            // (survival not yet unlocked) locks the survival button. Spec ops lock while
            // CurrentPrimary is below 8 and the boss flag while it is below 7, so at 7 the boss
            // opens but spec ops stay locked. Sniper locks until CurrentSpecops reaches 1, and
            // shooting range and PvP until XP reaches rank index 3.
            bool survivalLocked = missionSet.missions.Count <= 0;
            bool bossLocked = !UserPreferences.SurvivalUnlocked;
            // Even after unlocking, the weapon trial stays locked while its timer has time left.
            bool challengeLocked = !UserPreferences.ChallengeUnlocked || WeaponTrialMissionTimer.TimeUntilNextMission > 0;
            bool specOpsLocked = missionSet.CurrentPrimary < 8;
            bool unlockBoss = missionSet.CurrentPrimary < 7;
            bool unlockSniper = missionSet.CurrentSpecops < 1;
            bool unlockShootingRange = UserPreferences.XpCount < PersistentAssets.instance.ranks.GetXpForRankIndex(3);
            bool unlockPvp = UserPreferences.XpCount < PersistentAssets.instance.ranks.GetXpForRankIndex(3);

            // The spec-ops story is only considered once spec ops are reachable and not all
            // completed.
            if (!missionSet.AllSpecCompleted && !specOpsLocked) {
                CheckSpecOpsStory();
            }

            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.primary, survivalLocked && missionSet.world == ChallengeMissionSet.World.harbor, CheckPrimary);
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.survival, bossLocked && missionSet.world == ChallengeMissionSet.World.harbor, CheckSurvival);
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.weaponTrial, challengeLocked, CheckChallenge);
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.specOp, specOpsLocked && missionSet.world == ChallengeMissionSet.World.harbor, CheckSpecOps);
            // The boss button runs two actions: the briefing, then the weak-weapon warning.
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.boss, unlockBoss &&  missionSet.world == ChallengeMissionSet.World.harbor, 
                ()=>{ 
                    CheckBoss(); 
                    ShowBossPopup();
                } );
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.sniper, unlockSniper &&  missionSet.world == ChallengeMissionSet.World.harbor, CheckSniper);
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.shootingRange, unlockShootingRange && missionSet.world == ChallengeMissionSet.World.harbor, CheckShootingRange);
            _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.pvp_sniper, unlockPvp && missionSet.world == ChallengeMissionSet.World.harbor, CheckPvp);
            
            // A rebuild reopens the same type the player last chose; only the first run defaults
            // to primary.
            if(currentButton == null){
                CheckPrimary();
            }else{
                ClickButtonForMissionType(currentButton.Value);
            }
        }

        /// <summary>
        /// Maps a mission type to its Check handler; any type without a case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void ClickButtonForMissionType(ChallengeMission.Type type) {
            switch (type) {
                case ChallengeMission.Type.survival:
                    CheckSurvival();
                    break;
                case ChallengeMission.Type.primary:
                    CheckPrimary();
                    break;
                case ChallengeMission.Type.specOp:
                    CheckSpecOps();
                    break;
                case ChallengeMission.Type.boss:
                    CheckBoss();
                    break;
                case ChallengeMission.Type.weaponTrial:
                    CheckChallenge();
                    break;
                case ChallengeMission.Type.sniper:
                    CheckSniper();
                    break;
                case ChallengeMission.Type.pvp_sniper:
                    CheckPvp();
                    break;
                case ChallengeMission.Type.shootingRange:
                    CheckShootingRange();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// For survival, boss and weapon trial it saves the unlock and clears the button's lock;
        /// the other listed types change nothing, and an unlisted type only logs. For the boss, the
        /// lock is lifted inside the popup callback, so it waits until the weak-weapon popup has
        /// loaded and been shown.
        /// </summary>
        public void UnlockGameType(ChallengeMission.Type type) {
            switch (type) {
                case ChallengeMission.Type.survival:
                    UserPreferences.SurvivalUnlocked = true;
                    _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.survival, false, CheckSurvival);
                    break;
                case ChallengeMission.Type.primary:
                    break;
                case ChallengeMission.Type.specOp:
                    break;
                case ChallengeMission.Type.boss:
                    UserPreferences.BossUnlocked = true;
                    PopupLoader.PopupDelegate<BossWeaponTooWeakPopup> onConfirm = (confirm) => {
                        confirm.Show((int)missionSet.world);
                        _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.boss, false, CheckBoss);
                    };
                    PopupLoader.Instance.GetPopup(onConfirm);
                    break;
                case ChallengeMission.Type.weaponTrial:
                    UserPreferences.ChallengeUnlocked = true;
                    _MapButtonsManager.SetMissionTypeLocking(ChallengeMission.Type.weaponTrial, false, CheckChallenge);
                    break;
                case ChallengeMission.Type.sniper:
                    break;
                case ChallengeMission.Type.pvp_sniper:
                    break;
                case ChallengeMission.Type.shootingRange:
                    break;
                default:
                    DDebug.LogError(type + " not found!", LogTags.defaultTag);
                    break;
            }
        }

        /// <summary>
        /// Compares the recommended power of boss[0] with the best equipped non-sniper power:
        /// recommended 120 against best 100 loads the popup, and 100 against 100 does not. The
        /// world index is captured before loading, so the popup shows the world that was current at
        /// the click.
        /// </summary>
        void ShowBossPopup() {
            int world = (int)missionSet.world;
            int bestLvl = EquipmentManager.Instance.GetBestEquippedWeaponPowerButNotSniper();
            if (missionSet.boss[0].RecommendedWeaponPower > bestLvl) {
                PopupLoader.PopupDelegate<BossWeaponTooWeakPopup> onConfirm = (popup) => {
                    popup.Show(world);
                };
                PopupLoader.Instance.GetPopup(onConfirm);
            }
        }

        /// <summary>
        /// Opens the sniper PvP screen at once in the editor, or when weapon bundles and PvP maps
        /// are both cached. Otherwise it asks to download; confirming starts PreloadPvp and the
        /// progress bar. The completion callback opens the screen only if both caches are now
        /// present, and does nothing otherwise.
        /// </summary>
        void CheckPvp() {
            if (!(BundleDownloadManager.AreWeaponBundlesCached() && BundleDownloadManager.ArePvpMapsCached()) && !Application.isEditor) {
                PopupLoader.PopupDelegate<ConfirmRejectMonit> onConfirm = delegate (ConfirmRejectMonit confirm) {
                    confirm.onConfirmClick = delegate (GameObject go) {
                        var instance = BundleDownloadManager.Instance;
                        instance.PreloadPvp(delegate {
                            if (BundleDownloadManager.AreWeaponBundlesCached() && BundleDownloadManager.ArePvpMapsCached()) {
                                UIMap.Show("sniperPvP");
                            }
                        });
                        DownloadProgressBar.StartDownload();
                    };
                    confirm.Show(Localization.Get("downloadweaponbundleheader"), Localization.Get("downloadAllWeaponBundlesDesc"), false);
                };
                PopupLoader.Instance.GetPopup(onConfirm);
            }
            else {
                UIMap.Show("sniperPvP");
            }
        }

        void CheckShootingRange() {
            UIMap.Show("shootingRange");
        }

        /// <summary>
        /// Shows the set's current main mission with its MissionArray; GetCurrentMainMission must
        /// return a mission because it is dereferenced right away.
        /// </summary>
        void CheckPrimary() {
            CurrentSet = missionSet;
            CurrentMission = missionSet.GetCurrentMainMission();
            briefing.gameObject.SetActive(true);
            briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray);
            _MapButtonsManager.SetActiveButton(ChallengeMission.Type.primary);
            currentButton = ChallengeMission.Type.primary;
        }

        /// <summary>
        /// Sets missionType explicitly because CheckChallenge writes weaponTrial onto the result of
        /// the same GetSurvivalMission call; the set's survival list and the extra true flag go to
        /// the briefing.
        /// </summary>
        void CheckSurvival() {
            CurrentSet = missionSet;
            CurrentMission = missionSet.GetSurvivalMission();
            CurrentMission.missionType = ChallengeMission.Type.survival;
            briefing.gameObject.SetActive(true);
            briefing.Show(CurrentMission, CurrentSet, CurrentSet.survival, true);
            _MapButtonsManager.SetActiveButton(ChallengeMission.Type.survival);
            currentButton = ChallengeMission.Type.survival;
        }

        /// <summary>
        /// Falls back to the set's first sniper mission when there is no current one; First throws
        /// if the sniper list is empty. The mission's Locked flag is passed to the briefing.
        /// </summary>
        void CheckSniper() {
            var sniperMission = missionSet.GetCurrentSniperMission();

            if (sniperMission != null) {
                CurrentSet = missionSet;
                CurrentMission = sniperMission;
                briefing.gameObject.SetActive(true);
                briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
            }
            else {
                CurrentSet = missionSet;
                CurrentMission = missionSet.sniper.First();
                briefing.gameObject.SetActive(true);
                briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
            }
            _MapButtonsManager.SetActiveButton(ChallengeMission.Type.sniper);
            currentButton = ChallengeMission.Type.sniper;
        }

        /// <summary>
        /// Unlike the sniper and spec-ops handlers it has no fallback: with no current boss
        /// mission, nothing changes, including the highlight and currentButton.
        /// </summary>
        void CheckBoss() {
            var mission = missionSet.GetCurrentBossMission();
            if (mission != null) {
                CurrentSet = missionSet;
                CurrentMission = mission;
                briefing.gameObject.SetActive(true);
                briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
                _MapButtonsManager.SetActiveButton(ChallengeMission.Type.boss);
                currentButton = ChallengeMission.Type.boss;
            }
        }

        /// <summary>
        /// Same shape as CheckSniper, falling back to the first spec op, which must exist.
        /// </summary>
        void CheckSpecOps() {
            var specOpsMission = missionSet.GetCurrentSpecOpsMission();

            if (specOpsMission != null) {
                CurrentSet = missionSet;
                CurrentMission = specOpsMission;
                briefing.gameObject.SetActive(true);
                briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
            }
            else {
                CurrentSet = missionSet;
                CurrentMission = missionSet.specOps.First();
                briefing.gameObject.SetActive(true);
                briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
            }
            _MapButtonsManager.SetActiveButton(ChallengeMission.Type.specOp);
            currentButton = ChallengeMission.Type.specOp;
        }

        /// <summary>
        /// While the weapon-trial timer runs, only an info popup appears. Otherwise the set's
        /// survival mission is retyped as weaponTrial and is played at once, unless the set is
        /// bundled and its scene bundle is not cached. In that case a download is offered, and
        /// confirming preloads that bundle and the whole world without starting the mission.
        /// </summary>
        void CheckChallenge() {
            if (WeaponTrialMissionTimer.TimeUntilNextMission > 0) {
                PopupLoader.PopupDelegate<ConfirmMonit> onComplete = delegate (ConfirmMonit confirm) {
                    confirm.Show(Localization.Get("InfoPopupHeader"), Localization.Get("challengelockstatement"), false);
                };
                PopupLoader.Instance.GetPopup(onComplete);
            }
            else {
                CurrentSet = missionSet;
                CurrentMission = missionSet.GetSurvivalMission();
                CurrentMission.missionType = ChallengeMission.Type.weaponTrial;
                var bundleName = CurrentMission.SceneName.ToLower();
                if (CurrentSet.IsBundled && !AssetBundleManager.IsBundleCached(bundleName)) {
                    PopupLoader.PopupDelegate<ConfirmRejectMonit>
                    onDownloadConfirm = confirm => {
                        confirm.onConfirmClick = go => {
                            AssetBundleManager.PreLoadAssetBundle(bundleName);
                            BundleDownloadManager.Instance.PreloadWorld(missionSet);
                            DownloadProgressBar.StartDownload();
                        };
                        confirm.Show(Localization.Get("popupDownloadMissionHeader"), Localization.Get("popupDownloadMissionDsc"), false);
                    };
                    PopupLoader.Instance.GetPopup(onDownloadConfirm);
                }
                else {
                    // Recorded as last played before starting; Awake reads it when the map loads
                    // again.
                    MissionView.LastMissionPlayed = CurrentMission;
                    MissionView.instance.PlayMission(missionSet, CurrentMission);
                }
            }
        }

        /// <summary>
        /// Unlocks spec ops in order: a locked one opens if it is first or the one before it is
        /// Finished. With A finished, B locked and C locked, only B opens, because B itself is not
        /// finished. Runs only for non-preview sets whose first main mission is unlocked.
        /// </summary>
        void CheckSpecOpsUnlockedMissions() {
            if (!missionSet.IsWorldPreview) {
                ChallengeMission prev = null;
                if (!missionSet.missions[0].Locked) {
                    foreach (ChallengeMission m in missionSet.specOps) {
                        if (m.Locked) {
                            if (prev != null && prev.Finished || prev == null)
                                m.Locked = false;
                        }
                        prev = m;
                    }
                }
            }
        }

        /// <summary>
        /// Buttons are set up first. After one end-of-frame wait, spec ops are unlocked; after
        /// another, the view is built for the current world with GetCurrentMissionToShow.
        /// </summary>
        IEnumerator Start() {
            started = true;
            InitializeMapButtons();
            yield return new WaitForEndOfFrame();
            
            CheckSpecOpsUnlockedMissions();

            var set = MapView.AllSets.missionSets[MapView.CurrentWorld];
            yield return new WaitForEndOfFrame();

            CreateMissionSetView(set, GetCurrentMissionToShow());
        }

        /// <summary>
        /// Rebuilds the view on every re-enable after Start has run; before that, Start builds it
        /// itself.
        /// </summary>
        void OnEnable() {
            if (started) {
                CreateMissionSetView(MapView.AllSets.missionSets[MapView.CurrentWorld], GetCurrentMissionToShow());
            }
        }

        /// <summary>
        /// Looks up a mission of the current mission's type in the current mission's own set. When
        /// CurrentMission is null, a weapon trial or a shooting range, the main mission of the set
        /// at CurrentWorld is used instead.
        /// </summary>
        ChallengeMission GetCurrentMissionToShow() {
            ChallengeMission CurrentMissionProposed = null;
            if (CurrentMission != null && CurrentMission.missionType != ChallengeMission.Type.weaponTrial && CurrentMission.missionType != ChallengeMission.Type.shootingRange) {
                CurrentMissionProposed = GetMissionToShowInNewWorld(CurrentMission.missionSet);
            }
            return CurrentMissionProposed ?? AllSets.missionSets[CurrentWorld].GetCurrentMainMission();
        }

        /// <summary>
        /// Returns true after restoring the normal UI for a playable world, and false after putting
        /// up the lock screen. Preview worlds always lock. Unbundled worlds lock only when Locked
        /// and not the tutorial world. Bundled worlds lock when their first mission's scene bundle
        /// is not cached, or when Locked.
        /// </summary>
        bool CheckLockscreen() {
            if (lockScreen != null) {
                if (missionSet.IsWorldPreview) {
                    LockLockscreen();
                    return false;
                }

                if (!missionSet.IsBundled) {
                    if (missionSet.Locked && missionSet.world != ChallengeMissionSet.World.menu_tutorial) {
                        LockLockscreen();
                        return false;
                    }
                    TopBarAlpha.ShowTopbar();
                    UUI.instance.SetUIMenuActive(true);
                    leftPanelWithButtons.SetActive(true);
                    lockScreen.SetActive(false);
                    return true;
                }
                // Only the first mission's scene bundle is checked, named by the lowercased scene
                // name as in CheckChallenge.
                bool cached = AssetBundleManager.IsBundleCached(missionSet.GetAllMissions()[0].SceneName.ToLower());
                if (cached) {
                    if (missionSet.Locked) {
                        LockLockscreen();
                        return false;
                    }
                    UUI.instance.SetUIMenuActive(true);
                    leftPanelWithButtons.SetActive(true);
                    lockScreen.SetActive(false);
                    TopBarAlpha.ShowTopbar();
                    return true;
                }
                LockLockscreen();
                return false;
            }
            else {
                DDebug.LogError("Lockscreen reference is missing in " + this, LogTags.defaultTag);
                TopBarAlpha.ShowTopbar();
                return true;
            }
        }

        /// <summary>
        /// Hides the top bar, menu UI and left panel, shows the lock screen with its texture and
        /// text, and gives the download button a callback that rebuilds this set, so
        /// CheckLockscreen runs again when the callback fires.
        /// </summary>
        void LockLockscreen() {
            TopBarAlpha.HideTopbar();
            UUI.instance.SetUIMenuActive(false);
            if (downloadBundlesButton) {
                downloadBundlesButton.SetBundleDownloader(missionSet, () => CreateMissionSetView(missionSet, CurrentMission));
            }
            leftPanelWithButtons.SetActive(false);
            lockScreen.SetActive(true);
            LoadLockScreenTexture();
            if (lockedWorldButton) {
                lockedWorldButton.SetActive(missionSet.Locked || missionSet.IsWorldPreview);
                // Preview worlds read the comingSoon text and other worlds the locked text.
                lockedWorldLabel.text = Localization.Get(!missionSet.IsWorldPreview ? "locked" : "comingSoon");
            }
        }

        /// <summary>
        /// The percentage uses the P0 format, so a progress of 0.456 displays as 46 percent in the
        /// current culture's format while the radial fills to 0.456.
        /// </summary>
        void UpdateProgressBars(ChallengeMissionSet set) {
            if (missionsProgress != null) {
                missionsProgress.value = set.GetMainMissionProgress();
            }
            if (WorldProgressRadial && WorldProgressPercentage) {
                float worldProgress = set.GetWorldProgress();

                string tempStr = string.Format("{0:P0}", worldProgress);
                WorldProgressPercentage.text = tempStr;
                WorldProgressRadial.fillAmount = worldProgress;
            }
            if (specOpsProgress != null) {
                specOpsProgress.value = set.GetSpecOpsProgress();
            }
            if (sniperProgress != null) {
                sniperProgress.value = set.GetSniperProgress();
            }
        }

        /// <summary>
        /// Called by Start, OnEnable, world changes, the download callback and the story popup. For
        /// a locked world it stops after CheckLockscreen, and for a preview after the name refresh,
        /// so buttons, briefing and texture stay as they were. Otherwise it updates progress,
        /// dispatches the spec-op notification, shows the briefing for the given mission, clears
        /// OverrideCurrentWorld, and refreshes buttons, icon and background without the slide.
        /// </summary>
        public void CreateMissionSetView(ChallengeMissionSet set, ChallengeMission mission) {
            CurrentSet = set;
            missionSet = set;
            // A weaponTrial type left on the outgoing CurrentMission is set back to survival
            // before the mission is replaced, undoing CheckChallenge's retyping.
            if (CurrentMission != null && CurrentMission.missionType == ChallengeMission.Type.weaponTrial) {
                CurrentMission.missionType = ChallengeMission.Type.survival;
            }
            CurrentMission = mission;

            if (!CheckLockscreen())
                return;

            SetWorldNameAndNumber();

            if (set.IsWorldPreview) {
                return;
            }

            UpdateProgressBars(set);

            // Both branches dispatch true when the current spec op is unlocked, not finished, and
            // its recommended power is at most the best equipped power: sniper power for
            // sniper-rifle missions, otherwise general power, which BlockSpecOpsAndBossByTier
            // limits to the set's weaponTier. Recommended 80 against a best sniper power of 90
            // gives true; a locked, finished or empty spec-op list gives false.
            if (UserPreferences.BlockSpecOpsAndBossByTier) {
                if (set.specOps.Count > 0 && !set.specOps[set.GetCurrentSpecOpsMissionIndex()].Locked && !set.specOps[set.GetCurrentSpecOpsMissionIndex()].Finished) {
                    if (set.specOps[set.GetCurrentSpecOpsMissionIndex()].requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE 
                        && set.specOps[set.GetCurrentSpecOpsMissionIndex()].RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedSniperWeaponPower()) {
                        Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, true);
                    }
                    else if (set.specOps[set.GetCurrentSpecOpsMissionIndex()].RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedWeaponPowerButNotSniperForTier(set.weaponTier)) {
                        Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, true);
                    }
                }
                else {
                    Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, false);
                }
            }
            else {
                if (set.specOps.Count > 0 && !set.specOps[set.GetCurrentSpecOpsMissionIndex()].Locked && !set.specOps[set.GetCurrentSpecOpsMissionIndex()].Finished) {
                    if (set.specOps[set.GetCurrentSpecOpsMissionIndex()].requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE
                        && set.specOps[set.GetCurrentSpecOpsMissionIndex()].RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedSniperWeaponPower()) {
                        Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, true);
                    }
                    else if (set.specOps[set.GetCurrentSpecOpsMissionIndex()].RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedWeaponPowerButNotSniper()) {
                        Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, true);
                    }
                }
                else {
                    Evt<bool>.Dispatch(Events.SPEC_OP_NOTIFICATION_LABEL_CHANGE, false);
                }
            }

            // The mission argument is now CurrentMission, so it must not be null here.
            briefing.Show(CurrentMission, CurrentSet, CurrentMission.MissionArray, false, CurrentMission.Locked);
            briefing.gameObject.SetActive(true);

            // Clearing the override lets the next Awake choose the world itself again.
            OverrideCurrentWorld = false;
            // Runs after CheckLockscreen has hidden the lock screen, so InitializeMapButtons does
            // not return early.
            InitializeMapButtons();
            SetWorldChangeButtons();
            SetWorldNameAndNumber();
            SetBossIcon();
            LoadMapTexture(false, false);
        }

        /// <summary>
        /// Empties the queued menu tutorial popups whenever the map is disabled.
        /// </summary>
        void OnDisable() {
            PopupsHelper.MenuTutorialPopupsQueue.reset();
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Steps forward one world and rebuilds it, carrying the current mission type over through
        /// GetMissionToShowInNewWorld. The refresh calls after CreateMissionSetView also run when
        /// the new world is locked or a preview, and LoadMapTexture(true) slides the background in
        /// from the right.
        /// </summary>
        void NextWorld() {
            CurrentWorld++;
            var set = AllSets.missionSets[CurrentWorld];
            CreateMissionSetView(set, GetMissionToShowInNewWorld(set));
            InitializeMapButtons();
            SetWorldChangeButtons();
            SetWorldNameAndNumber();
            SetBossIcon();
            LoadMapTexture(true);
            AnimateMapIcons();
        }

        void AnimateMapIcons() {
            if (menuMapAnimations != null) {
                menuMapAnimations.AnimateObjects();
            }
        }

        /// <summary>
        /// The stage number is one-based: world index 2 shows the mapstage text followed by 3,
        /// uppercased. It reads the backing field, so it shows the clamped value.
        /// </summary>
        void SetWorldNameAndNumber() {
            stageNumber.text = (Localization.Get("mapstage") + " " + (currentWorld + 1)).ToUpper();
            worldName.text = Localization.Get(missionSet.missionNameLocalizationKey).ToUpper();
        }

        void SetBossIcon() {
            _MapButtonsManager.SetBossIcon(CurrentSet.bossIconSpriteName);
        }

        /// <summary>
        /// Shows the spec-ops intro story when the current spec op is not yet introduced, not
        /// locked, not finished, and within the best equipped power (sniper power for sniper-rifle
        /// missions, otherwise non-sniper). Closing the popup rebuilds the view on that spec op and
        /// opens its briefing. The result of GetCurrentSpecOpsMission is dereferenced, and
        /// InitializeMapButtons calls this only while spec ops are not all completed.
        /// </summary>
        void CheckSpecOpsStory() {
            var specOpsMission = missionSet.GetCurrentSpecOpsMission();

            var bestRecommendedWeaponTier = specOpsMission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE
                ? EquipmentManager.Instance.GetBestEquippedSniperWeaponPower()
                : EquipmentManager.Instance.GetBestEquippedWeaponPowerButNotSniper();

            //If need play story of specOps
            if (!specOpsMission.Introduced && !specOpsMission.Locked && !specOpsMission.Finished && specOpsMission.RecommendedWeaponPower <= bestRecommendedWeaponTier) {
                PopupLoader.PopupDelegate<StoryPopup>
                onLoad = (popup) => {
                    popup.Show(
                        SPECOPS_INTRODUCTION_TITLE_KEY,
                        SPECOPS_INTRODUCTION_DESCRIPTION_KEY,
                        false,
                        () => {
                            // Introduced is set only after the popup is closed, so a popup that is
                            // dismissed some other way is shown again next time. It is set before
                            // the view is rebuilt, which checks the story again.
                            specOpsMission.Introduced = true;
                            CreateMissionSetView(CurrentSet, specOpsMission);
                            CheckSpecOps();
                        }, string.Empty, string.Empty, string.Empty);
                };
                PopupLoader.Instance.GetPopup(onLoad);
            }
        }

        /// <summary>
        /// Mirror of NextWorld, one world back; LoadMapTexture(false) slides the background in from
        /// the left.
        /// </summary>
        void PreviousWorld() {
            CurrentWorld--;
            var set = AllSets.missionSets[CurrentWorld];
            CreateMissionSetView(set, GetMissionToShowInNewWorld(set));
            InitializeMapButtons();
            SetWorldChangeButtons();
            SetWorldNameAndNumber();
            SetBossIcon();
            LoadMapTexture(false);
            AnimateMapIcons();
        }

        /// <summary>
        /// Keeps the same kind of mission when switching worlds: survival, main, spec op, first
        /// boss or sniper of newWorld. Other types, a null CurrentMission, or a null lookup fall
        /// back to newWorld's current main mission. On a boss briefing, moving to a world with no
        /// boss shows its main mission.
        /// </summary>
        ChallengeMission GetMissionToShowInNewWorld(ChallengeMissionSet newWorld) {
            ChallengeMission result = null;
            if (CurrentMission != null) {
                switch (CurrentMission.missionType) {
                    case ChallengeMission.Type.survival:
                        result = newWorld.GetSurvivalMission();
                        break;
                    case ChallengeMission.Type.primary:
                        result = newWorld.GetCurrentMainMission();
                        break;
                    case ChallengeMission.Type.specOp:
                        result = newWorld.GetCurrentSpecOpsMission();
                        break;
                    case ChallengeMission.Type.boss:
                        result = newWorld.boss.FirstOrDefault();
                        break;
                    case ChallengeMission.Type.sniper:
                        result = newWorld.GetCurrentSniperMission();
                        break;
                    default:
                        result = newWorld.GetCurrentMainMission();
                        break;
                }
            }

            if (result == null) {
                result = newWorld.GetCurrentMainMission();
            }

            return result;
        }

        /// <summary>
        /// Loads the texture named by the set's mapScreenTexture from Resources; animate defaults
        /// to true, and isNext is used only by the slide.
        /// </summary>
        public void LoadMapTexture(bool isNext, bool animate = true) {
            if (missionSet != null) {
                var texture2d = Resources.Load<Texture2D>(MAP_TEXTURES_URL + missionSet.mapScreenTexture);
                backgroundMap.mainTexture = texture2d;
                if (animate) {
                    StartCoroutine(AnimateBackground(backgroundMap.gameObject, isNext));
                }
            }
        }

        /// <summary>
        /// Offsets the background half a unit in the direction, then moves it back one twentieth
        /// per frame for 10 frames, since 10 × 1/20 = 1/2, and it ends where it began.
        /// </summary>
        IEnumerator AnimateBackground(GameObject bg, bool isNext) {
            Vector3 direction;
            if (isNext) {
                direction = Vector3.right;
            }
            else {
                direction = Vector3.left;
            }
            bg.transform.position += direction / 2;
            for (int i = 0; i < 10; i++) {
                bg.transform.position -= direction / 20;
                yield return null;
            }
        }

        /// <summary>
        /// Fills the lock screen from the current set: its lockScreenTexture, the world title, and
        /// a message that is the set's missionSetName plus toUnlock when Locked, freeDownload
        /// otherwise, with preview worlds replaced by availableSoon. The children
        /// LockscreenWorldTitle and LockscreenMessage are found by name, so they must exist under
        /// lockScreen.
        /// </summary>
        public void LoadLockScreenTexture() {
            if (missionSet != null) {
                var texture2d = Resources.Load<Texture2D>(MAP_TEXTURES_URL + missionSet.lockScreenTexture);
                lockScreen.GetComponent<UITexture>().mainTexture = texture2d;
                lockScreen.transform.Find("LockscreenWorldTitle").GetComponent<UILabel>().text = Localization.Get(missionSet.missionNameLocalizationKey);
                lockScreen.transform.Find("LockscreenMessage").GetComponent<UILabel>().text = missionSet.Locked ? Localization.Get(missionSet.missionSetName + "toUnlock") : Localization.Get("freeDownload");
                if (missionSet.IsWorldPreview) {
                    lockScreen.transform.Find("LockscreenMessage").GetComponent<UILabel>().text = Localization.Get("availableSoon");
                }
            }
        }
    }
}

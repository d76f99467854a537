/*
 * Owns the eight map buttons and feeds them shared setup and per-mission-type state. Awake
 * collects the serialized views into one list and gives each the same atlases, colors and
 * background panel, which has to happen before any button is initialized. Callers then lock or
 * unlock each mission type through SetMissionTypeLocking, and pick the highlighted one through
 * SetActiveButton, which first clears every highlight and bubble. A Fire1 press hides every speech
 * bubble, and the boss button's reveal is followed by selecting the boss mission and requesting a
 * weapon popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gun.Map
{
    public class MapButtonsManager : MonoBehaviour
    {
        [SerializeField] private UIAtlas _AlwaysDarkAtlas;
        [SerializeField] private UIAtlas _SaturationAtlas;
        [SerializeField] private UIAtlas _ColoredAtlas;

        [SerializeField] private MapButtonView _PrimaryButton;
        [SerializeField] private MapButtonView _SniperButton;
        [SerializeField] private MapButtonView _SpecopsButton;
        [SerializeField] private MapButtonView _SurvivalButton;
        [SerializeField] private MapButtonView _ChallengeButton;
        [SerializeField] private MapButtonView _BossButton;
        [SerializeField] private MapButtonView _PvpButton;
        [SerializeField] private MapButtonView _ShootingRangeButton;

        [SerializeField] private Color _ActiveColor;
        [SerializeField] private Color _LockedIconTint;
        [SerializeField] private Color _LockedLabelBgColor;

        [SerializeField] private UIPanel _DarkBackground;

        /// <summary>
        /// Keys for each mission type's unlock condition; each is handed to its button and resolved
        /// only when the locked button is clicked.
        /// </summary>
        private const string PRIMARY_UNLOCK_REASON_LOCALIZATION_KEY = "PrimaryUnlockReason";
        private const string SNIPER_UNLOCK_REASON_LOCALIZATION_KEY = "SniperUnlockReason";
        private const string SPECOPS_UNLOCK_REASON_LOCALIZATION_KEY = "SpecopsUnlockReason";
        private const string SURVIVAL_UNLOCK_REASON_LOCALIZATION_KEY = "SurvivalUnlockReason";
        private const string CHALLENGE_UNLOCK_REASON_LOCALIZATION_KEY = "ChallengeUnlockReason";
        private const string BOSS_UNLOCK_REASON_LOCALIZATION_KEY = "BossUnlockReason";
        private const string PVP_UNLOCK_REASON_LOCALIZATION_KEY = "PvpUnlockReason";
        private const string SHOOTINGRANGE_UNLOCK_REASON_LOCALIZATION_KEY = "ShootingRangeUnlockReason";

        /// <summary>
        /// Built in Awake; the loops here reach only buttons in this list, so a new button needs
        /// both a field and an entry below.
        /// </summary>
        private List<MapButtonView> allButtonViews;

        private void Awake()
        {
            allButtonViews = new List<MapButtonView>
            {
                _PrimaryButton,
                _SniperButton,
                _SpecopsButton,
                _SurvivalButton,
                _ChallengeButton,
                _BossButton,
                _PvpButton,
                _ShootingRangeButton,
            };

            foreach (var buttonView in allButtonViews)
            {
                // The always-dark atlas becomes the locked atlas, the saturation atlas the
                // transition atlas whose material is faded during a reveal, and the colored atlas
                // the unlocked one.
                buttonView.SetAtlases(_AlwaysDarkAtlas, _ColoredAtlas, _SaturationAtlas);
                // SetColors also records each button's current label color as its default, so this
                // must run before any InitializeButton call recolors the label.
                buttonView.SetColors(_ActiveColor, _LockedIconTint, _LockedLabelBgColor);
                buttonView.SetDarkBackground(_DarkBackground);
            }
        }

        /// <summary>
        /// Writes the saved reveal flag for every button, so later unlocks skip the reveal.
        /// </summary>
        public void SetButtonsAnimated()
        {
            foreach (var buttonView in allButtonViews)
            {
                buttonView.HasBeenAnimated = true;
            }
        }

        private void Update()
        {
            // Any Fire1 press closes every open bubble, including ones opened by earlier clicks on
            // locked buttons.
            if (Input.GetButtonDown("Fire1"))
            {
                foreach (var buttonView in allButtonViews)
                {
                    buttonView.HideSpeechBubble();
                }
            }
        }

        private void DeactivateButtons()
        {
            foreach (var buttonView in allButtonViews)
            {
                buttonView.DeactivateButton();
                buttonView.HideSpeechBubble();
            }
        }

        public void SetBossIcon(string spriteName)
        {
            _BossButton.SetButtonIcon(spriteName);
        }

        public void SetActiveButton(ChallengeMission.Type missionType)
        {
            // Clearing all first leaves at most one button highlighted; switching from primary to
            // sniper turns off the primary indicator, then lights the sniper one.
            DeactivateButtons();

            switch (missionType)
            {
                case ChallengeMission.Type.survival:
                    _SurvivalButton.ActivateButton();
                    break;

                case ChallengeMission.Type.primary:
                    _PrimaryButton.ActivateButton();
                    break;

                case ChallengeMission.Type.specOp:
                    _SpecopsButton.ActivateButton();
                    break;

                case ChallengeMission.Type.boss:
                    _BossButton.ActivateButton();
                    break;

                case ChallengeMission.Type.weaponTrial:
                    _ChallengeButton.ActivateButton();
                    break;

                case ChallengeMission.Type.sniper:
                    _SniperButton.ActivateButton();
                    break;

                // pvp_sniper maps to the PvP button, not the sniper button.
                case ChallengeMission.Type.pvp_sniper:
                    _PvpButton.ActivateButton();
                    break;
                
                case ChallengeMission.Type.shootingRange:
                    _ShootingRangeButton.ActivateButton();
                    break;

                // An unlisted mission type throws, so a new type needs a case here and in
                // SetMissionTypeLocking.
                default:
                    throw new ArgumentOutOfRangeException("missionType", missionType, null);
            }
        }

        public void SetMissionTypeLocking(ChallengeMission.Type missionType, bool locked,
            UIButtonDelegate.UIDelegate onButtonClick)
        {
            switch (missionType)
            {
                case ChallengeMission.Type.survival:
                    _SurvivalButton.InitializeButton(locked, onButtonClick, SURVIVAL_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.primary:
                    _PrimaryButton.InitializeButton(locked, onButtonClick, PRIMARY_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.specOp:
                    _SpecopsButton.InitializeButton(locked, onButtonClick, SPECOPS_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.boss:
                    // The callback is set only when unlocking, and it fires only at the end of a
                    // reveal; an unlock with the flag already saved plays none, so it does not
                    // run.
                    if (!locked)
                    {
                        _BossButton.SetOnAnimationFinished(OnBossAnimationFinished);
                    }
                    _BossButton.InitializeButton(locked, onButtonClick, BOSS_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.weaponTrial:
                    _ChallengeButton.InitializeButton(locked, onButtonClick,
                        CHALLENGE_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.sniper:
                    _SniperButton.InitializeButton(locked, onButtonClick, SNIPER_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                case ChallengeMission.Type.pvp_sniper:
                    _PvpButton.InitializeButton(locked, onButtonClick, PVP_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;
                
                case ChallengeMission.Type.shootingRange:
                    _ShootingRangeButton.InitializeButton(locked, onButtonClick, SHOOTINGRANGE_UNLOCK_REASON_LOCALIZATION_KEY);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("missionType", missionType, null);
            }
        }

        private void OnBossAnimationFinished()
        {
            // After the boss reveal, selects the boss mission through the map view, then asks the
            // popup loader for the weapon popup and shows it for the current world.
            MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.boss);

            PopupLoader.PopupDelegate<BossWeaponTooWeakPopup> showWeaponPopup = bossWeapon =>
                bossWeapon.Show(MapView.CurrentWorld);
            PopupLoader.Instance.GetPopup(showWeaponPopup, null);
        }
    }
}

/*
 * Drives one tutorial or suggestion popup: either free text with optional navigation on confirm, a
 * cancel button and a scene filter, or a preset MenuTutorialPopupType built from localized
 * strings. Each public Show first asks the base class whether it may show; if that returns false
 * nothing more happens here, and ShowDequeuedPopup later accepts the same argument lists as 7 or 2
 * values. After the title, text and buttons are filled, the private Show plays the intro clip and
 * Hide plays the outro. Their finish callbacks report to analytics, toggle PopupCanvasBlocker,
 * raise the Event strings, call onHideDel and let the next queued popup appear.
 */
using UnityEngine;
using UnityHelpers;
using System;
using Gun.Map;

public class MenuTutorialPopup : AbstractSingletonPopup<MenuTutorialPopup> {

    /// <summary>
    /// Event names dispatched through Evt when the intro finishes and when the outro finishes.
    /// </summary>
    public struct Event {
        public const string POPUP_SHOWED = "MenuTutorialPopup.POPUP_SHOWED";  
        public const string POPUP_HIDDEN = "MenuTutorialPopup.POPUP_CLOSED";   
    }
    
    private UIPanel panel;

    /// <summary>
    /// NO_POPUP makes the typed Show return at once. Types without a case below still show, keeping
    /// whatever title, text and button handlers are already set.
    /// </summary>
    public enum MenuTutorialPopupType {
        firstEntryPopup,
        goToArsenal,
        firstSoloMission,
        secondTutorialMission,
        secondTutorialMissionFromMenu,
        firstSurvivalMission,
        buyingBoosts,
        map,
        upgradeFirstEnter,
        upgrade,
        firstSpecOps,
        firstBoss,
        NO_POPUP,
        waitForSpecOps,
        waitForBoss,
        switchWeapons,
        metroUnlocked,
        weaponForNewWorld,
        useBoostHint,
    }

    public UIText title, description;
    public GameObject okButton;
    public UIText okButtonLabel;
    public GameObject cancelButton;
    public UIText cancelButtonLabel;
    public GameObject eaglesIcon, lightningIcon;
    public UIText shortDescription;
    public GameObject blocker;

    public AnimationClip animationClip;

    public delegate void OnHide();
    /// <summary>
    /// Called once the hide animation ends; each Show overwrites it, and a null value is skipped.
    /// </summary>
    public OnHide onHideDel;

    public delegate void OnConfirm();

    public struct PopupContent {
        public string title;
        public string description;
        public string buttonDesc;
    }

    public override void Init() {
        base.Init();

        // Deactivating the root first keeps the popup invisible while its children are switched
        // on.
        gameObject.SetActive(false);
        //Activate children because their information (positions, scale) is used for animations
        //and the parent is not active at start
        foreach(Transform child in gameObject.transform) {
            child.gameObject.SetActive(true);
        }
        panel = GetComponent<UIPanel>();
    }

    /// <summary>
    /// When displayOnlyOn is given, the popup shows only in scenes whose names match
    /// case-insensitively, so an empty array never shows it.
    /// </summary>
    public void Show(string title, string content, string confirmBtnLabel = "OK",
            string viewToShowOnConfirm = "", string cancelBtnLabel = "",
            OnHide pOnHideDel = null, OnConfirm onConfirm = null, string[] displayOnlyOn = null) {

        if(displayOnlyOn != null) {
            string SceneName = "";
            UnityEngine.SceneManagement.Scene activeScene =
                    UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            SceneName = activeScene.name.ToLower();
            bool found = false;
            foreach(string s in displayOnlyOn) {
                if(s.ToLower() == SceneName) {
                    found = true;
                    break;
                }
            }
            if(found == false)
                return;
        }

        // The base decides whether to show now, and on false this call stops before touching any
        // label. A replay through ShowDequeuedPopup carries seven values, so displayOnlyOn is null
        // there.
        if(!base.Show(true, title, content, confirmBtnLabel, viewToShowOnConfirm,
                cancelBtnLabel, pOnHideDel, onConfirm))
            return;

        // Title and button labels are upper-cased here, but the description keeps its case.
        DisplayTitle(title.ToUpper());
        this.description.text = content;
        SetOKButton(confirmBtnLabel.ToUpper());
        // A null or empty cancel label hides the cancel button; otherwise the button closes the
        // popup without running the confirm action.
        if(string.IsNullOrEmpty(cancelBtnLabel)) {
            SetCancelButton(false);
        } else {
            SetCancelButton(cancelBtnLabel.ToUpper());
            cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Hide();
            };
        }
        // Confirm navigates only when the view name is non-empty and known to UIMap. Outside
        // MainMenu it loads that scene opened on the view; inside MainMenu it shows the view
        // directly. onConfirm then runs, and the popup hides last.
        okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
            if(!string.IsNullOrEmpty(viewToShowOnConfirm) && UIMap.NodeExists(viewToShowOnConfirm)) {
                if(!UnityHelpers.SceneHelpers.IsCurrentScene("MainMenu")) {
                    SceneLoader.Instance.LoadMainMenu(viewToShowOnConfirm);
                } else {
                    UIMap.Show(viewToShowOnConfirm);
                }
            }
            if(onConfirm != null) {
                onConfirm();
            }
            Hide();
        };
        // eaglesIcon may be unassigned; both Show overloads turn it off.
        if(eaglesIcon != null)
            eaglesIcon.SetActive(false);
        onHideDel = pOnHideDel;
        Show();
    }

    /// <summary>
    /// Plain title text, without its color tag, reported to analytics on show and on close; it
    /// keeps this default until DisplayTitle runs.
    /// </summary>
    string _currTitle = "MenuTutorialPopupNoTitle";

    public void Show(MenuTutorialPopupType type, OnHide pOnHideDel = null) {
        if(type == MenuTutorialPopupType.NO_POPUP)
            return;
        if(!base.Show(true, type, pOnHideDel))
            return;
        if(eaglesIcon != null)
            eaglesIcon.SetActive(false);

        // Cancel is hidden by default, and only cases that call SetCancelButton with a label bring
        // it back.
        SetCancelButton(false);

        switch(type) {

            case MenuTutorialPopupType.upgrade:
            DisplayTitle(Localization.Get("SuggestionPopupUpgradeHeader"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
            this.description.text = Localization.Get("SuggestionPopupUpgradeDsc");
            SetOKButton(Localization.Get("overviewUpgrade"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
            SetCancelButton(Localization.Get("SuggestionPopupCloseButton"));

            // These handlers play a blink animation and act only when it finishes, so the press is
            // visible before the popup closes.
            cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = cancelButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                    // Hides first, then loads the main menu opened on the weaponUpgrade view.
                    SceneLoader.Instance.LoadMainMenu("weaponUpgrade");
                };
                ans.Play();
            };
            break;
            case MenuTutorialPopupType.useBoostHint:
            DisplayTitle(Localization.Get("SuggestionPopupBoostHeader"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
            this.description.text = Localization.Get("SuggestionPopupBoostDsc");
            SetOKButton(Localization.Get("SuggestionPopupRetryButton"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
            SetCancelButton(Localization.Get("SuggestionPopupCloseButton"));
            
            cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = cancelButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            // Retry starts the current mission directly; this handler does not call Hide.
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                MissionView.PlayMission(ChallengeBalance.instance.currentMission, ChallengeBalance.instance.currentSet, true, true);
            };
            break;
            case MenuTutorialPopupType.switchWeapons:
            DisplayTitle(Localization.Get("SuggestionPopupWeaponSwitchHeader"));
            this.description.text = Localization.Get("SuggestionPopupWeaponSwitchHeaderDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.firstSpecOps:
            DisplayTitle(Localization.Get("SuggestionPopupSpecOpsHeader"));
            this.description.text = Localization.Get("SuggestionPopupSpecOpsDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.firstBoss:
            DisplayTitle(Localization.Get("SuggestionPopupBossHeader"));
            this.description.text = Localization.Get("SuggestionPopupBossDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.waitForSpecOps:
            DisplayTitle(Localization.Get("SuggestionPopupSpecOpsHeader"));
            this.description.text = Localization.Get("SuggestionPopupSpecOpsUnlockDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.waitForBoss:
            DisplayTitle(Localization.Get("SuggestionPopupBossHeader"));
            this.description.text = Localization.Get("SuggestionPopupBossUnlockDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.metroUnlocked:
            DisplayTitle(Localization.Get("mapMetro"));
            this.description.text = Localization.Get("SuggestionPopupMetroUnlockDsc");
            SetOKButton(Localization.Get("okButton"));
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = okButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            break;

            case MenuTutorialPopupType.weaponForNewWorld:
            DisplayTitle(Localization.Get("SuggestionPopupNewWeaponHeader"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
            this.description.text = Localization.Get("SuggestionPopupNewWeaponDsc");
            SetOKButton(Localization.Get("overviewArsenal"),
                    PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));  
            SetCancelButton(Localization.Get("SuggestionPopupCloseButton"));
            cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
                Galnovia.AnimEngine.UISpriteBlink ans = cancelButton.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>();
                ans.OnFinished = () => {
                    Hide();
                };
                ans.Play();
            };
            okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
            };
            break;
        }

        onHideDel = pOnHideDel;
        Show();
    }

    /// <summary>
    /// Zero or less shows the long description. A positive count shows the lightning icon and
    /// copies the current description into the short label; the count itself is not displayed.
    /// </summary>
    public void SetLightnings(int numLightnings) {
        if(numLightnings <= 0) {
            lightningIcon.SetActive(false);
            shortDescription.gameObject.SetActive(false);
            description.gameObject.SetActive(true);
        } else {
            lightningIcon.SetActive(true);
            shortDescription.gameObject.SetActive(true);
            description.gameObject.SetActive(false);
            shortDescription.text = description.text;
        }
    }

    private void DisplayTitle(string text) {
        DisplayTitle(text,
                PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
    }

    /// <summary>
    /// Prepends the color in square brackets as an inline tag on the label, while _currTitle keeps
    /// the untagged text for analytics.
    /// </summary>
    private void DisplayTitle(string text, Color color) {
        title.text = "[" + color.ToHexString() + "]" + text;
        _currTitle = text;
    }

    private void SetOKButton(string label) {
        SetOKButton(label, PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
    }

    /// <summary>
    /// Tints the button's UISprite; the one-argument overload uses green.
    /// </summary>
    private void SetOKButton(string label, Color buttonColor) {
        okButtonLabel.text = label;
        okButton.GetComponent<UISprite>().color = buttonColor;
    }

    private void SetCancelButton(bool visible) {
        cancelButton.SetActive(visible);
    }

    private void SetCancelButton(string label) {
        SetCancelButton(true);
        cancelButtonLabel.text = label;
    }

    /// <summary>
    /// Runs after the content is set. It activates the popup, returns to the long description
    /// through SetLightnings(0), reactivates the children and plays animationClip over 0 to 1.2
    /// with the last flag true. OnIntroFinish runs before POPUP_SHOWED is dispatched.
    /// </summary>
    private void Show() {
        gameObject.SetActive(true);
        SetLightnings(0);
        foreach(Transform child in gameObject.transform) {
            child.gameObject.SetActive(true);
        }

        UIClipAnimation clip = gameObject.SafeComponent<UIClipAnimation>();
        clip.SetAnimationParams(animationClip, gameObject, 0f, 1.2f, true);

        clip.OnFinished = delegate {
            OnIntroFinish();
            Evt.Dispatch(Event.POPUP_SHOWED);
        };

        clip.Play();
    }

    /// <summary>
    /// Does nothing if the popup is already inactive. Otherwise it plays the same clip with the
    /// last flag false and, when done, deactivates the popup, calls onHideDel, dispatches
    /// POPUP_HIDDEN and runs OnOutroFinish.
    /// </summary>
    public override void Hide() {
        UIClipAnimation clip = gameObject.SafeComponent<UIClipAnimation>();
        if(gameObject.activeSelf) {
            clip.SetAnimationParams(animationClip, gameObject, 0f, 1.2f, false);

            clip.OnFinished = delegate {
                gameObject.SetActive(false);
                if(onHideDel != null) onHideDel();
                Evt.Dispatch(Event.POPUP_HIDDEN);
                OnOutroFinish();            
            };
            clip.Play();

        }
    }

    /// <summary>
    /// Replays a stored call: seven values go to the text Show and two to the typed Show, while
    /// null or any other length is ignored. The casts throw if a stored value has another type.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams) {
        if(showParams != null) {
            if(showParams.Length == 7) {
                Show((string)showParams[0], (string)showParams[1], (string)showParams[2],
                        (string)showParams[3], (string)showParams[4],
                        (OnHide)showParams[5], (OnConfirm)showParams[6]);
            } else if(showParams.Length == 2) {
                Show((MenuTutorialPopupType)showParams[0], (OnHide)showParams[1]);
            }
        }
    }

    /// <summary>
    /// Blocks the popup canvas only once the intro has completed.
    /// </summary>
    protected override void OnIntroFinish() {
        ReportPopupToAnalytics(_currTitle);
        PopupCanvasBlocker.Block();
    }
    /// <summary>
    /// Unregisters this popup before asking for the next queued one, and unblocks the canvas last.
    /// </summary>
    protected override void OnOutroFinish() {
        ReportPopupClosedToAnalytics(_currTitle);
        UnregisterThisPopupDisplayed();
        ShowQueuedPopupIfNeeded();
        PopupCanvasBlocker.Unblock();
    }
}

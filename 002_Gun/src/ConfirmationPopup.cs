/*
 * Shows a purchase confirmation with a price, a soft or hard currency icon, a description and an
 * optional extra line, then runs the caller's success or reject callback. The item-specific Show
 * overloads build localized text and pass it to the six-argument Show. That Show first hands the
 * request to the base class's Show(false, ...) and stops if that returns false; ShowDequeuedPopup
 * later replays such a request with the same six values. The intro clip must finish before the
 * confirm button works, and Hide plays the clip again with a different final argument before
 * deactivating the children. The visible flag and the auto-close flag are shared between Show,
 * Hide and the auto-close coroutine.
 */
using JsonFx.Json;
using System;
using Galnovia.AnimEngine;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;
using UnityEngine;
using Object = UnityEngine.Object;

public class ConfirmationPopup : AbstractPopup
{
    /// <summary>
    /// Set by Awake, or filled lazily by Instance from a scene lookup.
    /// </summary>
    private static ConfirmationPopup instance;

    public GameObject confirmButton;
    public GameObject cancelButton;

    public AnimationClip animationClip;

    public UIText description;

    public UIText price;

    public UIText additionalInfo;

    public GameObject softCurrency;
    public GameObject hardCurrency;

    public AdjustBoundsToContent contentBoundingWidget;

    public BasicUIAnimManager animManager;

    private bool visible;

    private bool closeAutomatically;
    private IEnumerator autoClosingDelayCoroutine;

    /// <summary>
    /// Returns the cached popup, or else finds a scene object named "ConfirmationPopup" and caches
    /// its component; with no such object it returns null, so callers must check before use.
    /// </summary>
    public static ConfirmationPopup Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }

            GameObject popup = GameObject.Find("ConfirmationPopup");
            if (popup != null)
            {
                instance = popup.GetComponent<ConfirmationPopup>();
                return instance;
            }

            return null;
        }
    }

    void Awake()
    {
        // Overwrites any earlier cache, so the most recently awakened popup becomes Instance.
        instance = this;
    }

    /// <summary>
    /// Without an animManager the animation is not registered, but callers still call Play on it
    /// afterwards.
    /// </summary>
    private void RegisterAnimation(UIAnimation anim)
    {
        if (animManager != null)
        {
            animManager.AddAnimation(anim, null, 0f);
        }
    }

    public void Show(GearItem item, EvtDelegate onSuccess, EvtDelegate onReject = null)
    {
        // A weapon gets the "new weapon" text before its name, while other gear shows only the
        // name; both pass empty extra info, which hides the extra line.
        if (item as WeaponItem != null)
        {
            Show(item.Price, item.CurrencyTypeIsSoft,
                    Localization.Get("confirmationDscNewWeapon", true) + " " + item.LocalizedName,
                    String.Empty, onSuccess, onReject);
        }
        else
        {
            Show(item.Price, item.CurrencyTypeIsSoft,
                    item.LocalizedName, String.Empty, onSuccess, onReject);
        }
    }

    public void Show(WeaponSkin item, EvtDelegate onSuccess, EvtDelegate onReject = null)
    {
        Show(item.Price, item.CurrencyTypeIsSoft,
                Localization.Get("confirmationDscNewSkin", true) + " " + item.displayName,
                String.Empty, onSuccess, onReject);
    }

    public void Show(GearItem item, GearItemUpgrade upgrade, int level, EvtDelegate onSuccess, EvtDelegate onReject = null)
    {
        bool isWeapon = (item as WeaponItem != null);
        // Treated as seconds: for example 125 gives "2m " plus " 5s", which is "2m  5s"; 120 gives
        // "2m "; 45 gives " 45s"; zero or less leaves the string empty.
        int deliveryTime;
        if (isWeapon)
        {
            deliveryTime = DailyChallengeController.GetUpgradeDeliveryTimeForWeapon(level);
        }
        else
        {
            deliveryTime = DailyChallengeController.GetUpgradeDeliveryTimeForPowerup(level);
        }

        string deliverString = String.Empty;
        if (deliveryTime > 0)
        {
            int minutes = deliveryTime / 60;
            int seconds = deliveryTime % 60;
            if (minutes > 0)
            {
                deliverString = minutes.ToString() + "m ";
            }
            if (seconds > 0)
            {
                deliverString += " " + seconds.ToString() + "s";
            }
        }

        // The delivery label is added only when a time string was built, so an empty string hides
        // the extra line.
        Show(upgrade.Price, upgrade.currencyTypeIsSoft,
                Localization.Get("confirmationDscUpgradeLevel", true) + " " + level,
                (!string.IsNullOrEmpty(deliverString) ? Localization.Get("confirmationDscDelivery", true) + " " + deliverString : string.Empty),
                onSuccess, onReject);
    }

    /// <summary>
    /// The coroutine handle is kept so that Hide can stop a pending auto-close.
    /// </summary>
    public void CloseAutomaticallyAfterDelay(float delay)
    {
        closeAutomatically = true;

        autoClosingDelayCoroutine = AutoClosingDelay(delay);
        StartCoroutine(autoClosingDelayCoroutine);
    }


    IEnumerator AutoClosingDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (closeAutomatically)
        {
            // Clearing the flag before Hide means Hide does not try to stop this coroutine while
            // it is still running.
            closeAutomatically = false;

            Hide();
        }
    }

    public void Show(int neededResources, bool currencyIsSoft, string description, string additionalInfo, EvtDelegate onSuccess, EvtDelegate onReject = null)
    {
        // When the base class returns false, nothing in the popup is changed.
        if (!Show(false, neededResources, currencyIsSoft, description, additionalInfo, onSuccess, onReject))
        {
            return;
        }

        // Hide deactivates every child, so they are all reactivated before the popup is filled in.
        foreach (Transform trans in gameObject.transform)
        {
            trans.gameObject.SetActive(true);
        }
            
        price.text = neededResources.ToString();

        this.description.text = description;
        this.additionalInfo.text = additionalInfo;
        softCurrency.SetActive(currencyIsSoft);
        hardCurrency.SetActive(!currencyIsSoft);
        gameObject.SetActive(true);
        if (contentBoundingWidget != null)
        {
            contentBoundingWidget.Refresh(); 
        }

        visible = true;

        // The same UIClipAnimation component plays both intro and outro, and each call replaces
        // its OnFinished, so only the latest handler runs.
        UIClipAnimation uiClipAnim = gameObject.SafeComponent<UIClipAnimation>();
        RegisterAnimation(uiClipAnim);
        // Cancel works as soon as the popup shows: the button blinks, then onReject runs if given,
        // then Hide.
        cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler =
        delegate
        {
            UISpriteBlink spriteBlinkAnim = cancelButton.SafeComponent<UISpriteBlink>();
            RegisterAnimation(spriteBlinkAnim);
            spriteBlinkAnim.OnFinished =
            delegate
            {
                if (onReject != null)
                {
                    onReject();
                }
                Hide();
            };
            spriteBlinkAnim.SetAnimationParams(cancelButton, 0.0f, 0);
            spriteBlinkAnim.Play();
        };
            
        confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate { };
        uiClipAnim.OnFinished =
        delegate
        {
            // The confirm handler is attached only after the intro clip finishes, so an early tap
            // cannot confirm. Until then the button holds an empty handler set above.
            confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler =
            delegate
            {
                UISpriteBlink spriteBlinkAnim = confirmButton.SafeComponent<UISpriteBlink>();
                RegisterAnimation(spriteBlinkAnim);
                spriteBlinkAnim.OnFinished =
                delegate
                {
                    // onSuccess runs after Hide has started, and it is called without a null
                    // check, so callers must supply it.
                    Hide();
                    onSuccess();
                };
                spriteBlinkAnim.SetAnimationParams(confirmButton, 0.0f, 0);
                spriteBlinkAnim.Play();  
            };
            OnIntroFinish();
        };
        // The final argument is true here and false in Hide; this is the only difference between
        // the intro and outro calls.
        uiClipAnim.SetAnimationParams(animationClip, null, 0f, 1.1f, true);
        uiClipAnim.Play();   

        // The extra line's visibility is set after the first Refresh, so bounds are refreshed
        // again below to fit it.
        if (String.IsNullOrEmpty(additionalInfo))
        {
            this.additionalInfo.gameObject.SetActive(false);
        }
        else
        {
            this.additionalInfo.gameObject.SetActive(true);
        }

        if (contentBoundingWidget != null)
        {
            contentBoundingWidget.Refresh(); 
        }
    }

    /// <summary>
    /// Cancels a pending auto-close, then takes one of three paths: animated outro, instant
    /// deactivation, or, when not visible, OnOutroFinish only. OnOutroFinish is reached on every
    /// path.
    /// </summary>
    public override void Hide()
    {
        if (closeAutomatically)
        {
            closeAutomatically = false;
            StopCoroutine(autoClosingDelayCoroutine);
        }

        if (visible)
        {
            closeAutomatically = false;
            visible = false;   

            // Uses Unity's object truth test, so a missing or destroyed clip takes the instant
            // path.
            if (animationClip)
            {
                UIClipAnimation uiClipAnim = gameObject.SafeComponent<UIClipAnimation>();
                RegisterAnimation(uiClipAnim);
                uiClipAnim.OnFinished =
                delegate
                {
                    foreach (Transform trans in gameObject.transform)
                    {
                        trans.gameObject.SetActive(false);
                    }
                    OnOutroFinish();
                };
                uiClipAnim.SetAnimationParams(animationClip, null, 0f, 1.1f, false);
                uiClipAnim.Play();
            }    
            else
            {
                foreach (Transform trans in gameObject.transform)
                {
                    trans.gameObject.SetActive(false);
                }
                OnOutroFinish();
            }
            
        }
        else
        {
            OnOutroFinish();
        }       
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Only a six-element array in the parameter order of Show is replayed; any other array or
        // null is ignored, and wrongly typed elements make the casts throw.
        if ((showParams != null) && (showParams.Length == 6))
        {
            Show((int)showParams[0], (bool)showParams[1], (string)showParams[2], (string)showParams[3], (EvtDelegate)showParams[4], (EvtDelegate)showParams[5]);
        }
    }
}

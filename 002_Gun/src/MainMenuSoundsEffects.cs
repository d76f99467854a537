/*
 * Plays one-shot menu sounds in response to named events on the Evt bus. Awake subscribes one
 * handler per event, with both purchase-success names sharing a handler, and OnDestroy
 * unsubscribes the same pairs so a destroyed instance stops receiving them. Each handler plays its
 * serialized clip at the world origin.
 */
using Gun.Map;
using UnityEngine;

public class MainMenuSoundsEffects : MonoBehaviour
{
    /// <summary>
    /// Names other code dispatches to trigger these sounds; GO_TO_SHOP_PRESSED's value ends in
    /// GO_TO_SHOP, and a dispatcher must use that exact string.
    /// </summary>
    public struct Events
    {
        public const string OK_PRESSED = "MainMenuSoundsEffects.OK_PRESSED";
        public const string CANCEL_PRESSED = "MainMenuSoundsEffects.CANCEL_PRESSED";
        public const string GO_TO_SHOP_PRESSED = "MainMenuSoundsEffects.GO_TO_SHOP";
        public const string ROTATING_CARD = "MainMenuSoundsEffects.ROTATING_CARD";
        public const string DAILY_REWARD_TAKEN = "MainMenuSoundsEffects.DAILY_REWARD_TAKEN";
        public const string BOOBS_CLICKED = "MainMenuSoundsEffects.BOOBS_CLICKED";
    }

    [SerializeField] private AudioClip onPurchaseSuccessSound;

    [Header("Buttons")]
    [SerializeField] private AudioClip onOKButtonPressed;
    [SerializeField] private AudioClip onCancelButtonPressed;
    [SerializeField] private AudioClip onGoToArsenalButton;

    [Header("Daily rewards")]
    [SerializeField] private AudioClip onRotatingCard;
    [SerializeField] private AudioClip onDailyRewardTaken;
    [SerializeField] private AudioClip onBoobsClicked;

    private void Awake()
    {
        // These two literal names come from outside this class; a purchase reported under either
        // plays the same clip.
        Evt.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccessSound);
        Evt.Register("PMProductsList.PURCHASE_SUCCESS", OnPurchaseSuccessSound);
        Evt.Register(Events.OK_PRESSED, OnOKButtonPressed);
        Evt.Register(Events.CANCEL_PRESSED, OnCancelButtonPressed);
        Evt.Register(Events.GO_TO_SHOP_PRESSED, GoToArsenalPressed);
        Evt.Register(Events.DAILY_REWARD_TAKEN, OnDailyRewardTaken);
        Evt.Register(Events.BOOBS_CLICKED, OnBoobsClicked);
        Evt.Register(Events.ROTATING_CARD, OnRotatingCard);
    }

    /// <summary>
    /// Each pair here must match one in Awake so that no handler stays registered on a destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        Evt.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccessSound);
        Evt.Unregister("PMProductsList.PURCHASE_SUCCESS", OnPurchaseSuccessSound);
        Evt.Unregister(Events.OK_PRESSED, OnOKButtonPressed);
        Evt.Unregister(Events.CANCEL_PRESSED, OnCancelButtonPressed);
        Evt.Unregister(Events.GO_TO_SHOP_PRESSED, GoToArsenalPressed);
        Evt.Unregister(Events.DAILY_REWARD_TAKEN, OnDailyRewardTaken);
        Evt.Unregister(Events.BOOBS_CLICKED, OnBoobsClicked);
        Evt.Unregister(Events.ROTATING_CARD, OnRotatingCard);
    }

    private void OnPurchaseSuccessSound()
    {
        // PlayClipAtPoint creates a temporary audio source that is removed after the clip ends, so
        // overlapping events each play in full.
        AudioSource.PlayClipAtPoint(onPurchaseSuccessSound, Vector3.zero);
    }

    private void OnCancelButtonPressed()
    {
        AudioSource.PlayClipAtPoint(onCancelButtonPressed, Vector3.zero);
    }

    private void OnOKButtonPressed()
    {
        AudioSource.PlayClipAtPoint(onOKButtonPressed, Vector3.zero);
    }

    private void GoToArsenalPressed()
    {
        AudioSource.PlayClipAtPoint(onGoToArsenalButton, Vector3.zero);
    }

    private void OnBoobsClicked()
    {
        AudioSource.PlayClipAtPoint(onBoobsClicked, Vector3.zero);
    }

    private void OnDailyRewardTaken()
    {
        AudioSource.PlayClipAtPoint(onDailyRewardTaken, Vector3.zero);
    }

    private void OnRotatingCard()
    {
        AudioSource.PlayClipAtPoint(onRotatingCard, Vector3.zero);
    }
}

/*
 * Shows a popup telling the player their weapon is too weak for a world's boss, with that boss's
 * sprite and name and the map stage that killing it unlocks. Show returns early when the popup is
 * already on screen or queued. If base.Show does not accept it, Show stops before any setup, and a
 * popup that comes off the queue later re-enters Show through ShowDequeuedPopup with the stored
 * world number. Close and Buy both end in Hide, which releases the two blockers that Show took and
 * unloads the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossWeaponTooWeakPopup : AbstractPopup
{
    public struct Events
    {
        public const string OK_PRESSED = "BossWeaponTooWeakPopup.OkPressed";
        public const string CANCEL_PRESSED = "BossWeaponTooWeakPopup.CancelPressed";
    }

    [Header("All bosses")]
    [SerializeField]
    private Sprite[] bossSprites;

    [SerializeField]
    private string[] bossNames;

    [Header("Current boss")]
    [SerializeField]
    private Image currentBossSprite;
    [SerializeField]
    private Text currentBossName;
    [SerializeField]
    private Text newUnlockableLevel;

    [Header("Buttons")]
    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private Button buyBtn;

    public void Show(int currentWorldNum)
    {
        Debug.Log("+++ BossWeaponTooWeakPopup.Show : " + currentWorldNum);

        if (IsCurrPopupDisplayed())
        {
            return;
        }

        if (IsCurrPopupEnqueued())
        {
            return;
        }

        // The world number is passed as the single show parameter, which is the layout
        // ShowDequeuedPopup expects when it reads it back.
        if (!base.Show(true, new object[] { currentWorldNum }))
        {
            return;
        }

        gameObject.SetActive(true);

        PopupCanvasBlocker.Block();

        MenuScreenBlocker.Block();
        //Block the swipe in select mission equip selector menu
        closeBtn.onClick.AddListener(Close);
        buyBtn.onClick.AddListener(Buy);

        // currentWorldNum indexes both boss arrays directly, so it must be a valid index in
        // bossSprites and bossNames.
        currentBossSprite.sprite = bossSprites[currentWorldNum];
        currentBossName.text = bossNames[currentWorldNum];

        // The stage shown is currentWorldNum + 2, so world 0 shows stage 2; only world 3 adds the
        // upper-cased "comingsoon" text, giving "5 (…)".
        newUnlockableLevel.text = string.Format(
            "{0} <color=#ddab07ff>{1} {2}.</color>\n{3}",
            Localization.Get("killtounlock", true),
            Localization.Get("mapstage", true),
            (currentWorldNum + 2) + (currentWorldNum != 3 ? string.Empty : " (" + Localization.Get("comingsoon", true).ToUpper() + ")"),
            Localization.Get("bythewaybuybetterweapon", true)
        );

        OnIntroFinish();
    }

    /// <summary>
    /// Unblocks the same two blockers that Show blocked, keeping each block paired with an unblock.
    /// </summary>
    public override void Hide()
    {
        PopupCanvasBlocker.Unblock();

        MenuScreenBlocker.Unblock();

        PopupLoader.Instance.UnloadPopup<BossWeaponTooWeakPopup>();

        OnOutroFinish();
    }

    private void Close()
    {
        Evt.Dispatch("MainMenuSoundsEffects.CANCEL_PRESSED");

        this.Hide();
    }

    private void Buy()
    {
        Evt.Dispatch("MainMenuSoundsEffects.GO_TO_SHOP");

        UIMap.Show("packs", null);
        Hide();
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Anything other than exactly one parameter is ignored; the cast requires that parameter
        // to be a boxed int.
        if ((showParams != null) && (showParams.Length == 1))
        {
            Show((int)showParams[0]);
        }
    }
}

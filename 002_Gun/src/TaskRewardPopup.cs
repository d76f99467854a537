/*
 * Shows a popup for one VirtualGoodsTaskReward. Show first passes its arguments to the base popup,
 * then plays the intro clip and sound and makes the children visible. It then fills the header and
 * the four labels and shows either a weapon model icon or a sprite icon, and finally dispatches
 * SHOWN. Coroutines fade the labels in and grow the weapon icon. Hide plays the clip with its last
 * flag false before hiding the children.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections;
using System.Collections.Generic;

public class TaskRewardPopup : AbstractSingletonPopup<TaskRewardPopup>
{
    public struct Events
    {
        public const string SHOWN = "TaskRewardPopup.SHOWN";
    }
    //============================================
    [SerializeField]
    GameObject _CloseIcon;
    public GameObject CloseIcon
    {
        get { return _CloseIcon; }
    }
    [SerializeField]
    GameObject _CloseButton;
    [SerializeField]
    UIText _WeaponLabel0; //_RewardText
    [SerializeField]
    UIText _WeaponLabel1; //_RewardName
    [SerializeField]
    UIText _WeaponLabel2; //_RewardTitle
    [SerializeField]
    UIText _WeaponLabel3; //_WeaponCaptionText
    [SerializeField]
    UIText _HeaderText;
    [SerializeField]
    UIText _HeaderTextLittle;
    [SerializeField]
    GameObject _CurrenciesGO;
    [SerializeField]
    UIText _GoldLabel;
    [SerializeField]
    UIText _EaglesLabel;
    [SerializeField]
    AnimationClip _AnimationClip;
    [SerializeField]
    UISprite _RewardIcon;
    [SerializeField]
    GameObject _WeaponIcon;

    public override void Init()
    {
        base.Init();
        // The close button is wired only here, so Init must run before the button can hide the
        // popup.
        _CloseButton.SafeComponent<UIButtonDelegate>().onClickHandler = Hide;
    }

    public virtual bool Show(VirtualGoodsTaskReward reward, string header, string littleHeader)
    {
        // When the base popup refuses the call, none of the fields below are touched.
        if (!base.Show(true, reward, header, littleHeader))
            return false;
        if (reward == null)
            return false;

        // The intro animation and sound start before the texts are written, so all of this happens
        // in the same frame as the first visible one.
        if (!DisplayPopup())
        {
            return false;
        }

        // An empty header becomes the localized "Reward" plus a colon, e.g. "Reward:".
        if (string.IsNullOrEmpty(header))
        {
            header = Localization.Get("Reward") + ":";
        }

        if (string.IsNullOrEmpty(littleHeader))
        {
            littleHeader = string.Empty;
        }


        _HeaderText.text = header;
        _HeaderTextLittle.text = littleHeader;

        string weapon_label_1 = string.Empty;
        string weapon_label_2 = string.Empty;
        string weapon_label_3 = string.Empty;


        // The four checks run in order and each later match overwrites weapon_label_1, so weapon
        // beats skin, skin beats gears and gears beat currency. For example, SoftCurrency 50 gives
        // "[FFD203]50X[-] " plus the upper-cased name, and HardCurrency is used only when
        // SoftCurrency is not above zero.
        if (reward.SoftCurrency > 0f || reward.HardCurrency > 0f)
        {
            weapon_label_1 = "[FFD203]" + (reward.SoftCurrency > 0f ? reward.SoftCurrency : reward.HardCurrency ) + "X[-] " + reward.rewardName.ToUpper();
        }

        if (reward.ContainsGears())
        {
            weapon_label_1 = "[FFD203]" + reward.amountLabel + "X[-] " + reward.rewardName.ToUpper();
        }

        if (reward.ContainsSkin())
        {
            weapon_label_1 = "[FFD203]" + Localization.Get("confirmationDscNewSkin").ToUpper() + "[-]";
        }

        if (reward.ContainsWeapon())
        {
            weapon_label_1 = "[FFD203]" + Localization.Get("weapon") + "[-]";
            weapon_label_2 = reward.rewardName.ToUpper();
        }

        SetLabel(_WeaponLabel0, Localization.Get("Reward").ToUpper());
        SetLabel(_WeaponLabel1, weapon_label_1);
        SetLabel(_WeaponLabel2, weapon_label_2);
        SetLabel(_WeaponLabel3, weapon_label_3);


        // Weapon icons use the 3D model object and hide the sprite; any other icon name does the
        // reverse, so only one of the two is ever active.
        if (VirtualGoodsTaskReward.IsWeaponIcon(reward.iconName))
        {
            _WeaponIcon.SetActive(true);
            _RewardIcon.gameObject.SetActive(false);
            VirtualGoodsTaskReward.SetWeaponIcon(reward.iconName, _WeaponIcon, 4.98f, new Color(0.96f, 0.76f, 0f, 1), new Vector3(-146, 0, 0), new Vector3(0, 0, 23));
            StartCoroutine(AnimateGameObject(_WeaponIcon.gameObject));
        }
        else
        {
            _WeaponIcon.SetActive(false);
            _RewardIcon.gameObject.SetActive(true);
            VirtualGoodsTaskReward.SetSpriteIcon(reward.iconName, _RewardIcon, 300);
        }

        Evt<TaskRewardPopup>.Dispatch(Events.SHOWN, this);
        return true;
    }

    private bool DisplayPopup()
    {
        // Unity's overloaded equality makes this true for a destroyed component, which is how a
        // popup that no longer exists is refused.
        if (this == null)
        {
            return false;
        }

        UIClipAnimation anim;

        if (_AnimationClip)
        {
            anim = gameObject.SafeComponent<UIClipAnimation>();
            anim.SetAnimationParams(_AnimationClip, null, 0, 1.1f, true);
            anim.OnFinished = () => { OnIntroFinish(); };
            anim.Play();
        }

        SetThisVisible(true);

        AudioSource source = GetComponent<AudioSource>();
        if (source != null)
            source.Play();

        return true;
    }

    /// <summary>
    /// Only arrays of exactly three items are replayed, in the order reward, header, little header.
    /// A reward of the wrong type becomes null through "as", while a non-string header throws
    /// InvalidCastException.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 3)
        {
            Show(showParams[0] as VirtualGoodsTaskReward, (string)showParams[1], (string)showParams[2]);
        }
    }

    private void SetLabel(UIText label, string text)
    {
        SetLabel(label, text, new Color(1, 1, 1));
    }

    /// <summary>
    /// The colour tag goes ahead of the text, so colour tags inside the text, such as [FFD203],
    /// still override it. Every call also starts its own fade-in.
    /// </summary>
    private void SetLabel(UIText label, string text, Color color)
    {
        label.text = "[" + color.ToHexString() + "]" + text;
        StartCoroutine(AnimateAlpha(label.GetComponent<UIWidget>()));
    }

    /// <summary>
    /// The object starts at a quarter of its scale and grows by 10% each fixed step until its
    /// magnitude reaches the original. Since 1.1^14 ≈ 3.80 and 1.1^15 ≈ 4.18, that takes 15 steps,
    /// and the last line snaps back to the exact scale.
    /// </summary>
    private IEnumerator AnimateGameObject(GameObject obj)
    {
        Vector3 scale = obj.transform.localScale;
        obj.transform.localScale /= 4.0f;
        while (obj.transform.localScale.magnitude < scale.magnitude)
        {
            obj.transform.localScale *= 1.1f;
            yield return new WaitForFixedUpdate();
        }
        obj.transform.localScale = scale;
    }

    /// <summary>
    /// The alpha goes through 31 steps, i/30 for i from 0 to 30, one per fixed update.
    /// </summary>
    private IEnumerator AnimateAlpha(UIWidget label = null)
    {
        label.alpha = 0;
        for (int i = 0; i <= 30; i++)
        {
            label.alpha = (float)i / 30.0f;
            yield return new WaitForFixedUpdate();
        }
        label.alpha = 1.0f;
    }

    /// <summary>
    /// Only the direct children are toggled, so the popup's own GameObject stays active, which
    /// Unity needs for its coroutines and animation to run.
    /// </summary>
    public virtual void SetThisVisible(bool value)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// With a clip, the children are hidden only once the reversed animation finishes. Without one,
    /// they are hidden at once. Either way, SimpleMonit is hidden straight away.
    /// </summary>
    public override void Hide()
    {
        if (_AnimationClip)
        {
            var anim = gameObject.SafeComponent<UIClipAnimation>();
            anim.OnFinished = () =>
            {
                SetThisVisible(false);
                OnOutroFinish();
            };
            anim.SetAnimationParams(_AnimationClip, null, 0, 1.1f, false);
            anim.Play();
        }
        else
        {
            SetThisVisible(false);
            OnOutroFinish();
        }
        PopupLoader.Instance.HidePopup<SimpleMonit>();
    }
}

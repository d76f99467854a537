/*
 * Drives one map button through its locked, unlocked and active looks, and plays a one-time unlock
 * reveal. A manager first supplies the atlases, colors and background panel, then calls
 * InitializeButton. A locked button shows a padlock and answers clicks with a speech bubble
 * holding a localized unlock condition. An unlocked one swaps to the colored atlas and runs the
 * supplied click handler. The first time an unlocked button is initialized without its saved flag,
 * it starts locked and a coroutine blocks input, waits out any popups, fades to full saturation,
 * saves the flag and re-enters UnlockButton to finish.
 */
using System;
using System.Collections;
using Galnovia;
using UnityEngine;

namespace Gun.Map
{
    public class MapButtonView : MonoBehaviour
    {
        public struct Events
        {
            /// <summary>
            /// Dispatched through Evt once the reveal ends, before the finish callback runs and
            /// before the screen blockers are released.
            /// </summary>
            public const string AnimationCompleted = "MapButtonView.AnimationCompleted";
        }

        [SerializeField] private UISprite _ButtonIcon;
        [SerializeField] private UIButtonDelegate _ButtonActionDelegate;
        [SerializeField] private MenuSpeechBubble _SpeechBubble;
        [SerializeField] private MenuSpeechBubble.BubblePointerDirection bubbleDirection;
        [SerializeField] private GameObject _ActiveButtonIndicator;
        [SerializeField] private UITexture _PadlockIcon;
        [SerializeField] private UITexture _LabelBg;
        [SerializeField] private AudioClip _UnlockEffect;
        /// <summary>
        /// When set, HasBeenAnimated reads true whatever is stored, so UnlockButton never starts
        /// the reveal and goes straight to the unlocked look.
        /// </summary>
        [SerializeField] private bool _NeverAnimate;

        private UIButtonDelegate.UIDelegate onButtonClick;
        /// <summary>
        /// Key for the speech bubble text shown when a locked button is clicked.
        /// </summary>
        private string unlockConditionLocalizationKey;

        private UIAtlas lockedAtlas;
        private UIAtlas unlockedAtlas;
        private UIAtlas transitionAtlas;
        private Color activeColor;
        private Color lockedIconTint;
        private Color lockedLabelBgColor;
        private Color defaultLabelBgColor;
        private Animator unlockAnimator;
        private UIPanel darkBackground;
        /// <summary>
        /// Tracks the current look so DeactivateButton leaves a locked button's label tinted
        /// instead of restoring the default color.
        /// </summary>
        private bool locked;

        public bool HasBeenAnimated
        {
            get
            {
                if (_NeverAnimate)
                {
                    return true;
                }
                else
                {
                    // The key is the prefix plus the GameObject name, so two buttons with the same
                    // name share one flag, and renaming a button makes its flag read false again.
                    return PersistentData.GetBool(HAS_BEEN_ANIMATED + gameObject.name, false,
                        PersistentData.StartTrackMode.notEncrypted);
                }
            }
            set { PersistentData.SetBool(HAS_BEEN_ANIMATED + gameObject.name, value, false); }
        }
        
        private Action onAnimationFinished;
        /// <summary>
        /// Prefix for the per-button key; for example, a GameObject named BossButton is stored
        /// under "MapButtonView.BossButton".
        /// </summary>
        private const string HAS_BEEN_ANIMATED = "MapButtonView.";

        private void Awake()
        {
            // This Animator receives the Reveal trigger; UnlockingCoroutine enables it only for
            // the reveal and disables it a second after.
            unlockAnimator = GetComponent<Animator>();
        }

        public void SetAtlases(UIAtlas lockedAtlas, UIAtlas unlockedAtlas, UIAtlas transitionAtlas)
        {
            this.lockedAtlas = lockedAtlas;
            this.unlockedAtlas = unlockedAtlas;
            this.transitionAtlas = transitionAtlas;
        }

        public void SetColors(Color activeColor, Color lockedIconTint, Color lockedLabelBgColor)
        {
            this.activeColor = activeColor;
            this.lockedIconTint = lockedIconTint;
            this.lockedLabelBgColor = lockedLabelBgColor;

            // Captures the label's current color as the unlocked default, so this must run before
            // anything recolors _LabelBg, such as LockButton or ActivateButton.
            defaultLabelBgColor = _LabelBg.color;
        }

        public void SetDarkBackground(UIPanel darkBackground)
        {
            this.darkBackground = darkBackground;
        }

        public void SetButtonIcon(string spriteName)
        {
            _ButtonIcon.spriteName = spriteName;
        }
        
        public void SetOnAnimationFinished(Action onAnimationFinsihed)
        {
            onAnimationFinished = onAnimationFinsihed;
        }

        public void DeactivateButton()
        {
            _ActiveButtonIndicator.SetActive(false);

            if (!locked)
            {
                _LabelBg.color = defaultLabelBgColor;
            }
        }

        public void ActivateButton()
        {
            _ActiveButtonIndicator.SetActive(true);
            // Applies the active color even to a locked button; DeactivateButton then restores the
            // default only when the button is unlocked.
            _LabelBg.color = activeColor;
        }

        public void ClickButton()
        {
            // Invokes whichever handler is installed, so on a locked button this shows the speech
            // bubble rather than running the click action.
            _ButtonActionDelegate.onClickHandler();
        }

        /// <summary>
        /// Must follow SetAtlases and SetColors, since both paths read the atlases and colors they
        /// store.
        /// </summary>
        public void InitializeButton(bool locked, UIButtonDelegate.UIDelegate onButtonClick,
            string unlockConditionLocalizationKey)
        {
            this.unlockConditionLocalizationKey = unlockConditionLocalizationKey;
            this.onButtonClick = onButtonClick;

            if (locked)
            {
                LockButton();
            }
            else
            {
                UnlockButton();
            }
        }

        private void LockButton()
        {
            _ButtonIcon.atlas = lockedAtlas;
            _PadlockIcon.gameObject.SetActive(true);
            _LabelBg.color = lockedLabelBgColor;
            _ButtonIcon.color = lockedIconTint;

            // The lambda reads the field when clicked, so the text comes from whatever key is
            // stored at click time.
            _ButtonActionDelegate.onClickHandler = () =>
                ShowSpeechBubble(Localization.Get(unlockConditionLocalizationKey, true));

            // Click animation on the delegate's object, when present, is turned off while locked
            // and back on in UnlockButton.
            var animCtrl = _ButtonActionDelegate.GetComponent<TriggerAnimations>();
            if (animCtrl != null)
            {
                animCtrl.EnablePlayOnClick(false);
            }
            
            locked = true;
        }

        private void UnlockButton()
        {
            // With no saved flag, the button is shown locked and then animated; the coroutine
            // calls back here after saving the flag, which takes the else branch.
            if (!HasBeenAnimated)
            {
                LockButton();
                StartUnlockingAnimation();
            }
            else
            {
                _PadlockIcon.gameObject.SetActive(false);
                _LabelBg.color = defaultLabelBgColor;
                _ButtonIcon.color = Color.white;

                _ButtonIcon.atlas = unlockedAtlas;
                _ButtonActionDelegate.onClickHandler = onButtonClick;

                var animCtrl = _ButtonActionDelegate.GetComponent<TriggerAnimations>();
                if (animCtrl != null)
                {
                    animCtrl.EnablePlayOnClick(true);
                }
                
                locked = false;
            }
        }

        public void HideSpeechBubble()
        {
            if (_SpeechBubble != null && _SpeechBubble.gameObject.activeInHierarchy)
            {
                _SpeechBubble.Hide();
            }
        }

        private void ShowSpeechBubble(string speechText)
        {
            if (_SpeechBubble != null)
            {
                _SpeechBubble.Show(speechText, bubbleDirection);
            }
            else
            {
                DDebug.LogError("No speech bubble attached", LogTags.defaultTag);
            }
        }

        private void StartUnlockingAnimation()
        {
            // Both blockers are released only at the coroutine's end, so input stays blocked for
            // the whole reveal.
            MenuScreenBlocker.Block();
            PopupCanvasBlocker.Block();

            StartCoroutine(UnlockingCoroutine());
            // The coroutine runs up to its first wait synchronously, so popups are already held
            // when the atlas is swapped here.
            _ButtonIcon.atlas = transitionAtlas;
        }

        private IEnumerator UnlockingCoroutine()
        {
            int saturationProperty = UnityEngine.Shader.PropertyToID("_Saturation");

            // Holding popups keeps new ones from opening mid-reveal; the loop below then waits in
            // 0.3 s steps until those already shown are gone.
            AbstractPopup.HoldAllPopups(true);
            yield return new WaitForSeconds(0.3f);

            while (AbstractPopup.AnyPopupsDisplyed())
            {
                yield return new WaitForSeconds(0.3f);
            }

            unlockAnimator.enabled = true;
            unlockAnimator.SetTrigger("Reveal");
            AudioSource.PlayClipAtPoint(_UnlockEffect, Vector3.zero);

            float saturation = 0f;
            yield return new WaitForSeconds(0.5f);

            // Saturation rises by 0.05 before each use, so about 20 frames take it from 0 to 1;
            // float rounding can add one more step, and Color.Lerp clamps its t at 1.
            while (saturation < 1f)
            {
                transitionAtlas.spriteMaterial.SetFloat(saturationProperty, saturation += 0.05f);
                _LabelBg.color = Color.Lerp(lockedLabelBgColor, defaultLabelBgColor, saturation);
                _ButtonIcon.color = Color.Lerp(lockedIconTint, Color.white, saturation);
                yield return new WaitForEndOfFrame();
            }

            // Saving the flag first is what makes the UnlockButton call take the unlocked branch
            // instead of starting another reveal.
            HasBeenAnimated = true;
            UnlockButton();

            yield return new WaitForSeconds(1f);
            unlockAnimator.enabled = false;

            Evt.Dispatch(Events.AnimationCompleted);
            if (onAnimationFinished != null)
            {
                onAnimationFinished();
            }

            // Released last, after the callback, so anything the callback starts still runs while
            // popups are held and input is blocked.
            AbstractPopup.HoldAllPopups(false);
            MenuScreenBlocker.Unblock();
            PopupCanvasBlocker.Unblock();
        }
    }
}

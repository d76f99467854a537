/*
 * Color blink for a UISprite. Play builds a TweenColor on the target once, going from fromColor to
 * the sprite's current color over blinkDuration and optionally shaped by animCurve. When the tween
 * ends, OnAnimFinished raises the base callback and destroys the tween, so the next Play builds a
 * fresh one. Kill clears the tween's callbacks and rewinds it.
 */
using UnityEngine;
using UnityHelpers;



namespace Galnovia.AnimEngine
{
    [RequireComponent(typeof(UISprite))]
    internal class UISpriteBlink : UIAnimation
    {
        [SerializeField]
        private float blinkDuration = 0.3f;

        [SerializeField]
        private Color fromColor = Color.white;

        [SerializeField]
        private AnimationCurve animCurve;

        [SerializeField]
        private bool playOnClick;

        private TweenColor tween;


        /// <summary>
        /// Click handler; it plays only when playOnClick is set.
        /// </summary>
        void OnClick()
        {
            if (playOnClick)
                Play();
        }


        public override void Play()
        {

            base.Play();
            if (tween == null)
            {
                tween = animationTarget.SafeComponent<TweenColor>();
                tween.duration = blinkDuration;
                tween.from = fromColor;
                tween.to = animationTarget.GetComponent<UISprite>().color;
                if(animCurve != null)
                    tween.animationCurve = animCurve;
                // Clearing first leaves OnAnimFinished as the tween's only finish callback.
                tween.onFinished.Clear();

                // Go
                tween.SetOnFinished(OnAnimFinished);
            }
            if(delay >0)
                tween.delay = delay;
            tween.PlayForward();

        }

        protected override void OnAnimFinished()
        {
            base.OnAnimFinished();
            Destroy(tween);
        }

        public override void Pause()
        {
            base.Pause();
        }

        public override void Resume()
        {
            base.Resume();
        }

        public override void Kill()
        {
            base.Kill();

            if (tween != null)
            {
                tween.onFinished.Clear();
                
                tween.ResetToBeginning();
            }

        }
    }
}

/*
 * Plays a springy impact on a target with LeanTween, scaling its size, its local z position, or
 * both, by impactSize. Play records the starting scale and z. In normal mode it jumps to the
 * enlarged state and tweens back. In reverse mode it tweens out to the enlarged state and snaps
 * back to the recorded values when done. The single tween field receives the easing and the
 * completion callback that calls OnAnimFinished, and later Pause, Resume and Kill.
 */
using UnityEngine;

namespace Galnovia.AnimEngine
{
    internal class UIImpactAnim : UIAnimation
    {
        [SerializeField]
        private float impactSize = 3f;
        [SerializeField]
        private float animTime = 0.2f;

        [SerializeField]
        private bool animPosition;
        [SerializeField]
        private bool animScale = true;
        [SerializeField]

        private bool reverse = false;


        /// <summary>
        /// When both animScale and animPosition are set, this ends up holding the position tween.
        /// The easing, onComplete and pause/resume calls then act on that tween, while the scale
        /// tween keeps its defaults.
        /// </summary>
        protected LTDescr tween = null;

        /// <summary>
        /// Captured at each Play and used by Kill and by the reverse completion to restore the
        /// target.
        /// </summary>
        private Vector3 scaleBeforeTween;
        private float positionZBeforeTween;

        public override void Play()
        {
            if (!isPlaying)
            {
                base.Play();

                scaleBeforeTween = animationTarget.transform.localScale;
                positionZBeforeTween = animationTarget.transform.localPosition.z;

                if (!reverse)
                {
                    if (animScale)
                    {
                        // Example: scale (1,1,1) with impactSize 3 and animTime 0.2 is set to
                        // (3,3,3) at once, then tweens back to (1,1,1) over 0.2 s.
                        animationTarget.transform.localScale = new Vector3(animationTarget.transform.localScale.x * impactSize, animationTarget.transform.localScale.y * impactSize, animationTarget.transform.localScale.z * impactSize);
                        tween = LeanTween.scale(animationTarget, scaleBeforeTween, animTime);
                    }
                    if (animPosition)
                    {
                        // Only z is multiplied: z 10 with impactSize 3 jumps to 30 and eases back
                        // to 10, while z 0 stays 0.
                        animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, animationTarget.transform.localPosition.y, animationTarget.transform.localPosition.z * impactSize);
                        tween = LeanTween.moveLocalZ(animationTarget, positionZBeforeTween, animTime);
                    }
                }
                else
                {
                    if (animScale)
                    {
                        // Reverse grows from the current scale to the multiplied one; the
                        // completion handler then restores the recorded scale.
                        Vector3 scaleOnImpact = new Vector3(animationTarget.transform.localScale.x * impactSize, animationTarget.transform.localScale.y * impactSize, animationTarget.transform.localScale.z * impactSize); ;
                        tween = LeanTween.scale(animationTarget, scaleOnImpact, animTime);
                    }
                    if (animPosition)
                    {
                        Vector3 futureLocalPosition = new Vector3(animationTarget.transform.localPosition.x, animationTarget.transform.localPosition.y, animationTarget.transform.localPosition.z * impactSize);
                        tween = LeanTween.moveLocalZ(animationTarget, futureLocalPosition.z, animTime);
                    }
                }
                tween.tweenType = LeanTweenType.easeSpring;

                if (!reverse)
                {
                    tween.onComplete = delegate ()
                    {
                        OnAnimFinished();
                    };
                }
                else
                {
                    tween.onComplete = delegate ()
                    {
                        // Restores both recorded values whichever flags were on, so the reverse
                        // impact ends at the start state.
                        animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, animationTarget.transform.localPosition.y, positionZBeforeTween);
                        animationTarget.transform.localScale = scaleBeforeTween;
                        OnAnimFinished();
                    };
                }
            }
        }

        public override void Kill()
        {
            base.Kill();

            // Cancels the tween, then puts scale and z back to the values recorded at the last
            // Play.
            tween.cancel();
            animationTarget.transform.localScale = scaleBeforeTween;
            animationTarget.transform.localPosition = new Vector3(animationTarget.transform.localPosition.x, animationTarget.transform.localPosition.y, positionZBeforeTween);
        }

        public override void Pause()
        {
            base.Pause();

            tween.pause();
        }

        public override void Resume()
        {
            base.Resume();

            tween.resume();
        }

        /// <summary>
        /// This overload leaves animPosition, animScale and reverse at their current values.
        /// </summary>
        public void SetAnimationParams(float impactSize = 3f, float animTime = 0.2f, GameObject animationTarget = null,
                                       float delay = 0f, int numLoops = 0, bool playOnEnable = false)
        {
            base.SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);

            this.impactSize = impactSize;
            this.animTime = animTime;
        }

        public void SetAnimationParams(float impactSize = 3f, float animTime = 0.2f, bool animPosition = false, bool animScale = true, GameObject animationTarget = null,
                                       float delay = 0f, int numLoops = 0, bool playOnEnable = false, bool reverse = false)
        {
            base.SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);

            this.impactSize = impactSize;
            this.animTime = animTime;

            this.animPosition = animPosition;

            this.animScale = animScale;

            this.reverse = reverse;
        }
    }
}

/*
 * Shake animation that hands the work to a Shake component, which SafeComponent fetches or adds on
 * the target, passing it strength and duration. Pause and Resume switch that component's enabled
 * flag, and Kill resets it.
 */
using UnityEngine;
using UnityHelpers;

namespace Galnovia.AnimEngine
{
    internal class UIShakeAnim : UIAnimation
    {
        private Shake shake;

        [SerializeField]
        private float duration = 0.2f;

        [SerializeField]
        private float strength = 5;

        public override void Play()
        {
            base.Play();
            shake = animationTarget.gameObject.SafeComponent<Shake>();
            shake.StartShake(strength, duration);
            // Completion is forwarded from the Shake component only when OnFinished is already set
            // at the moment Play runs.
            if (OnFinished != null)
                shake.OnFinished = () => { OnFinished(); };
        }

        /// <summary>
        /// Kill, Pause and Resume use the shake field that Play assigns, so Play must have run
        /// first.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            shake.Reset();
        }

        public override void Pause()
        {
            base.Pause();
            shake.enabled = false;
        }

        public override void Resume()
        {
            base.Resume();
            shake.enabled = true;
        }

        public void SetAnimationParams(float strength = 5, float duration = 0.2f, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
        {
            base.SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);
            this.strength = strength;
            this.duration = duration;
        }
    }
}

/*
 * Base component for UI animations: it holds the shared settings (target, delay, loop count,
 * auto-play) and a playing flag, while subclasses drive the actual effect. Play runs Validate
 * first, so a null target falls back to this GameObject and a negative delay or loop count becomes
 * zero. OnEnable can start Play at once or after a delay coroutine. Subclasses call OnAnimFinished
 * when done, which clears the flag and raises OnFinished.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Galnovia.AnimEngine
{
    public abstract class UIAnimation : MonoBehaviour, IAnimation
    {
        [SerializeField]
        protected int numLoops;
        [SerializeField]
        protected float delay;
        protected GameObject animationTarget;
        [SerializeField]
        protected bool playOnEnable;
        public Action OnFinished;
        protected bool isPlaying;

        public virtual void Play()
        {
            Validate();
            isPlaying = true;
        }

        public virtual void Kill()
        {
            isPlaying = false;
        }

        public virtual void Pause()
        {
            isPlaying = false;
        }

        public virtual void Resume()
        {
            isPlaying = true;
        }

        public virtual bool IsPlaying()
        {
            return isPlaying;
        }
        /// <summary>
        /// With playOnEnable set and a delay of 0.5, Play runs through PlayDelayed half a second
        /// after enabling; with no delay it runs in the same frame.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (playOnEnable)
            {
                if (delay > 0)
                    StartCoroutine(PlayDelayed(delay));
                else
                    Play();
            }
        }

        public virtual void SetAnimationParams(GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
        {
            this.animationTarget = animationTarget;
            this.delay = delay;
            this.numLoops = numLoops;
            this.playOnEnable = playOnEnable;
        }


        protected virtual IEnumerator PlayDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            Play();
        }

        /// <summary>
        /// Normalizes the settings in place before each Play: a null target becomes this
        /// GameObject, and a delay of -1 or a loop count of -3 becomes 0.
        /// </summary>
        protected virtual bool Validate()
        {
            if (animationTarget == null) animationTarget = gameObject;
            if (delay < 0) delay = 0;
            if (numLoops < 0) numLoops = 0;

            return true;
        }


        protected virtual void OnAnimFinished()
        {
            isPlaying = false;
            if (OnFinished != null)
                OnFinished();
        }


    }
}

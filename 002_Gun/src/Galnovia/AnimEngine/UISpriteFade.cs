/*
 * Fades a UISprite's alpha from 1 to 0 in a coroutine and then calls OnAnimFinished. The sprite
 * color seen at Play is kept, so Kill or ResetColor can restore it. Play ignores calls while the
 * animation is already playing.
 */
using UnityEngine;
using System.Collections;
using UnityHelpers;


namespace Galnovia.AnimEngine
{
    internal class UISpriteFade : UIAnimation
    {
        [SerializeField]
        private float animTime = 0.2f;
        protected Color colorBefore;
        protected UISprite sprite;

        public override void Play()
        {
            if (!isPlaying)
            {
                base.Play();

                sprite = animationTarget.GetComponent<UISprite>();

                colorBefore = sprite.color;
                gameObject.SetActive(true);
                // The coroutine is started by name so that Kill can stop it with StopCoroutine
                // using the same string.
                StartCoroutine("ChangeAlphaCor");
            }
        }

        IEnumerator ChangeAlphaCor()
        {
            float alpha = 1.0f;

            // Alpha drops by 0.01 per step, with a wait of animTime/100 before each drop. With
            // animTime 0.2 that is about 100 steps of 0.002 seconds, though each wait lasts at
            // least one frame.
            while (alpha >= 0f)
            {
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
                yield return new WaitForSeconds(animTime / 100);
                alpha -= 0.01f;
            }

            OnAnimFinished();
        }

        public void ResetColor()
        {
            sprite.color = colorBefore;
        }

        public override void Kill()
        {
            base.Kill();
            StopCoroutine("ChangeAlphaCor");
            sprite.color = colorBefore;
        }

        public override void Pause()
        {
            base.Pause();
        }

        public override void Resume()
        {
            base.Resume();
        }

        public void SetAnimationParams(float animTime = 0.2f, GameObject animationTarget = null, float delay = 0, int numLoops = 0, bool playOnEnable = false)
        {
            base.SetAnimationParams(animationTarget, delay, numLoops, playOnEnable);
            this.animTime = animTime;
        }
    }
}

/*
 * Plays an AnimationClip through the target's legacy Animation component, adding the component and
 * the clip when needed, at a set speed and optionally backwards from the clip's end. With numLoops
 * at zero, Play starts the clip once, and a coroutine waits the clip length plus 0.1 seconds
 * before calling OnAnimFinished. With numLoops above zero, LoopAnimation plays the clip that many
 * times back to back. OnAnimFinished samples the clip at time 0 on the target before raising the
 * base callback. Pause sets the clip speed to 0, and Resume restores the signed speed.
 */
using UnityEngine;
using System.Collections;
using Galnovia.AnimEngine;
using UnityHelpers;

public class UIClipAnimation : UIAnimation
{
    [SerializeField]
    protected AnimationClip clipToPlay;

    /// <summary>
    /// The serialized default of 0 leaves the clip from advancing unless it is changed;
    /// SetAnimationParams defaults it to 1.
    /// </summary>
    [SerializeField]
    protected float speed = 0;

    [SerializeField]
    protected bool playBackwards;
    [SerializeField]
    protected bool playOnClick;

    public void SetAnimationParams(AnimationClip clipToPlay, GameObject animationTarget = null,  float delay = 0, float speed = 1, bool playBackwards = false, int numLoops = 0)
    {
        this.clipToPlay = clipToPlay;
        this.speed = speed;
        this.playBackwards = playBackwards;
        // playOnEnable is always passed as false here.
        base.SetAnimationParams(animationTarget, delay, numLoops, false);
    }

    void OnClick()
    {
        if (clipToPlay != null && playOnClick)
            Play();
    }


    public override void Play()
    {
        if(numLoops > 0)
        {
            gameObject.SetActive(true);
            StartCoroutine(LoopAnimation());
        }
        else
        {
            base.Play();

            // Without a clip, OnFinished is raised at once, bypassing OnAnimFinished.
            if (clipToPlay != null)
            {
                PrepareAniamtion();
            }
            else
            {
                if (OnFinished != null)
                    OnFinished();
                return;
            }


            gameObject.SetActive(true);
            StartCoroutine(WaitTillAnimFinish());
            animationTarget.GetComponent<Animation>().Play(clipToPlay.name);
        }

    }

    void PrepareAniamtion()
    {
        // Checks animationTarget and adds the component there when it is missing.
        if (animationTarget.GetComponent<Animation>() == null)
            animationTarget.SafeComponent<Animation>();

        animationTarget.GetComponent<Animation>().AddClip(clipToPlay, clipToPlay.name);

        if (playBackwards)
        {
            // Playing backwards means a negative speed that starts at the clip's end. For example,
            // speed 1 on a 2-second clip gives speed -1 starting from time 2.
            animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = -speed;
            animationTarget.GetComponent<Animation>()[clipToPlay.name].time = clipToPlay.length;
        }
        else
        {
            animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = speed;
            animationTarget.GetComponent<Animation>()[clipToPlay.name].time = 0;
        }
    }


    public override void Kill()
    {
        base.Kill();
    }

    public override void Pause()
    {
        base.Pause();
        animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = 0;
    }

    public override void Resume()
    {
        base.Resume();

        if (playBackwards)
            animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = -speed;
        else
            animationTarget.GetComponent<Animation>()[clipToPlay.name].speed = speed;
    }

    public override bool IsPlaying()
    {
        return animationTarget.GetComponent<Animation>().IsPlaying(clipToPlay.name);
    }

    protected override bool Validate()
    {
        if (clipToPlay == null)
        {
            DDebug.Log("clipToPlay is not assigned in the inspector, the animation of " + gameObject + " will not be played", LogTags.defaultTag);
            return false;
        }

        return base.Validate();
    }

    protected override void OnAnimFinished()
    {
        clipToPlay.SampleAnimation(animationTarget, 0);
        base.OnAnimFinished();
    }

    /// <summary>
    /// Each pass prepares and restarts the clip, then waits clipToPlay.length seconds. So numLoops
    /// 3 on a 0.5-second clip finishes after about 1.5 seconds; the wait does not take speed into
    /// account.
    /// </summary>
    IEnumerator LoopAnimation()
    {
        int numPlayed = 0;


        base.Play();

        // numPlayed grows once per play until it reaches numLoops.
        while(numPlayed < numLoops)
        {
            PrepareAniamtion();
            animationTarget.GetComponent<Animation>().Play(clipToPlay.name);
            yield return new WaitForSeconds(clipToPlay.length);
            numPlayed++;
        }
        OnAnimFinished();
        yield break;
    }

    IEnumerator WaitTillAnimFinish()
    {
        yield return new WaitForSeconds(animationTarget.GetComponent<Animation>()[clipToPlay.name].length + 0.1f);
        OnAnimFinished();        
    }
}

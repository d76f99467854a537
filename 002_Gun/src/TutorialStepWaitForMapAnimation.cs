/*
 * Waits for the map button animation to finish. The step ends on MapButtonView.AnimationCompleted
 * or after a four-second timeout, whichever comes first. Exit stops the timer and removes the
 * listener, so the other path does not call Exit again.
 */
using System.Collections;
using Galnovia.Interfaces;
using UnityEngine;

public class TutorialStepWaitForMapAnimation : TutorialStateStep
{
    private const float TIMEOUT = 4.0f;
    private ICoroutable _coroutinesRunner;
    private Coroutine _timeoutCoroutine;

    public TutorialStepWaitForMapAnimation(ICoroutable coroutinesRunner)
    {
        _coroutinesRunner = coroutinesRunner;
        OnEnter += delegate
        {
            _timeoutCoroutine = _coroutinesRunner.StartCoroutine(WaitForAnimTimeout());
            Evt.Register("MapButtonView.AnimationCompleted", OnAnimationCompleted);
        };
        OnExit += delegate
        {
            KillTimeout();
            Evt.Unregister("MapButtonView.AnimationCompleted", OnAnimationCompleted);
        };
    }

    private void OnAnimationCompleted()
    {
        Exit();
    }

    private IEnumerator WaitForAnimTimeout()
    {
        yield return new WaitForSeconds(TIMEOUT);
        Exit();
    }

    private void KillTimeout()
    {
        // Returns early when no timer is running, so repeated exits do nothing here.
        if(_timeoutCoroutine == null) return;
        _coroutinesRunner.StopCoroutine(_timeoutCoroutine);
        _timeoutCoroutine = null;
    }
    
}

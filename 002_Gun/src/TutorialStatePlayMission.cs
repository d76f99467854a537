/*
 * Base class for tutorial states that play a mission. It gives subclasses ready-made steps to load
 * a mission, wait for it to end, wait for the next-mission click, wait for the next normal wave,
 * and show aiming hints. Subclasses choose and order these steps in DefineAllSteps and supply the
 * mission through GetMissionToBePlayed. The aim-and-shoot step shares one coroutine handle with
 * ShowAimingTutorial, which repeats the aiming hint until KillShowAimingTutorialCoroutine stops
 * it.
 */
using System.Collections;
using Galnovia.Interfaces;

public abstract class TutorialStatePlayMission : TutorialState
{
    #region Private Variables
    /// <summary>
    /// Handle of the running ShowAimingTutorial loop, or null when none is running;
    /// KillShowAimingTutorialCoroutine stops the loop and resets this to null.
    /// </summary>
    UnityEngine.Coroutine _showAimingTutorialCoroutine;
	#endregion

	#region Public
    public abstract ChallengeMission GetMissionToBePlayed();

	public TutorialStatePlayMission(ICoroutable coroutinesRunner) : base(coroutinesRunner)
    {
    }
	#endregion
	
	#region Protected
    protected virtual void DefineLoadMission(ChallengeMission mission, bool isChallenge = false)
    {
        TutorialStepLoadMission loadMissionStep = new TutorialStepLoadMission(mission, isChallenge);
        AddStep(loadMissionStep);
    }
    /// <summary>
    /// Marks the state finished when the mission-complete step exits, so a later step such as the
    /// next-mission click does not hold back completion.
    /// </summary>
    protected void DefineWaitForMissionComplete()
    {
        TutorialStepWaitForMissionComplete waitForMissionStep = new TutorialStepWaitForMissionComplete();
        waitForMissionStep.OnExit += delegate
        {
            MarkStateFinished(true);
        };

        AddStep(waitForMissionStep);
    }
    protected void DefineWaitForNextMissionClick()
    {
        TutorialStepWaitForNextMissionClick waitForNextMission = new TutorialStepWaitForNextMissionClick();
        AddStep(waitForNextMission);
    }
    /// <summary>
    /// The step ends on the first SpawningNormalWave event after entry; the handler is only
    /// registered while the step is active.
    /// </summary>
    protected void DefineWaitingForNextWave()
    {
        TutorialStateStep waitingFor2ndWave = new TutorialStateStep();

        // On wave end command
        EvtDelegate onTutorialEnemyOnScene = delegate ()
        {
            waitingFor2ndWave.Exit();
        };

        // Enter
        waitingFor2ndWave.OnEnter += delegate ()
        {
            EvtBase<EvtDelegate>.Register("SpawningNormalWave", onTutorialEnemyOnScene);
        };

        // Exit
        waitingFor2ndWave.OnExit += delegate ()
        {
            EvtBase<EvtDelegate>.Unregister("SpawningNormalWave", onTutorialEnemyOnScene);
        };

        AddStep(waitingFor2ndWave);
    }

    /// <summary>
    /// The step shows the aiming hint on entry and ends on the first kill event or wave end,
    /// whichever comes first. Only the kill path dispatches the hide event before exiting.
    /// </summary>
    protected void DefineSingleAimingHint()
    {
        TutorialStateStep aimingHint = new TutorialStateStep();

        // On wave end command
        EvtDelegate onEnemyWaveEnd = delegate ()
        {
            aimingHint.Exit();
        };

        // On kill command
        EvtDelegate<WeaponItem, Enemy, bool, bool> onEnemyKilled = delegate (WeaponItem data, Enemy enemy, bool headshot, bool barrel)
        {
            Evt.Dispatch("TutorialHideAimingTutorialEvent");
            aimingHint.Exit();
        };

        // Enter
        aimingHint.OnEnter += delegate ()
        {
            EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Register("TaskKillEvent", onEnemyKilled);
            EvtBase<EvtDelegate>.Register("EndWaveEvent", onEnemyWaveEnd);

            // Show it
            Evt.Dispatch("TutorialShowAimingTutorialEvent");
        };

        // Exit
        aimingHint.OnExit += delegate ()
        {
            EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Unregister("TaskKillEvent", onEnemyKilled);
            EvtBase<EvtDelegate>.Unregister("EndWaveEvent", onEnemyWaveEnd);
        };

        AddStep(aimingHint);
    }

    /// <summary>
    /// While this step is active, targeting an enemy swaps the repeating aiming hint for the
    /// tap-to-shoot hint. Losing the target hides tap-to-shoot and restarts the aiming loop. The
    /// step ends on wave end, and its exit stops the loop and hides both hints.
    /// </summary>
    protected void DefineAimAndShootHelpers()
    {
        TutorialStateStep aimAndShootHelpers = new TutorialStateStep();

        // On wave end command
        EvtDelegate onEnemyWaveEnd = delegate ()
        {
            aimAndShootHelpers.Exit();
        };

        // On targeting enemy
        EvtDelegate<bool> targetingEnemy = delegate (bool targeting)
        {
            // If targeting, show aim and shoot. Else, show shoot basic
            if (targeting)
            {
                KillShowAimingTutorialCoroutine();

                Evt.Dispatch("TutorialHideAimingTutorialEvent");
                Evt.Dispatch("TutorialShowTapToShootNoFadeEvent");
            }
            else
            {
                Evt.Dispatch("TutorialHideTapToShootEvent");

                // StartCoroutine runs ShowAimingTutorial up to its first yield right away. Its
                // opening kill therefore stops the previous loop held in the field before this new
                // handle replaces it.
                _showAimingTutorialCoroutine = _coroutinesRunner.StartCoroutine(ShowAimingTutorial());
            }
        };

        // Enter
        aimAndShootHelpers.OnEnter += delegate ()
        {
            Evt.Dispatch("TutorialHideTapToShootEvent");

            // A loop is started only when none is stored, so entering while a loop already runs
            // does not start a second one.
            if (_showAimingTutorialCoroutine == null)
            {
                _showAimingTutorialCoroutine = _coroutinesRunner.StartCoroutine(ShowAimingTutorial());
            }

            EvtBase<EvtDelegate<bool>>.Register("PlayerWeapon.TargettingEnemy", targetingEnemy);
            EvtBase<EvtDelegate>.Register("EndWaveEvent", onEnemyWaveEnd);
        };

        // Exit
        aimAndShootHelpers.OnExit += delegate ()
        {
            EvtBase<EvtDelegate<bool>>.Unregister("PlayerWeapon.TargettingEnemy", targetingEnemy);
            EvtBase<EvtDelegate>.Unregister("EndWaveEvent", onEnemyWaveEnd);

            KillShowAimingTutorialCoroutine();

            Evt.Dispatch("TutorialHideAimingTutorialEvent");
            Evt.Dispatch("TutorialHideTapToShootEvent");
        };

        AddStep(aimAndShootHelpers);
    }

    /// <summary>
    /// Waits 0.2 seconds, then hides and reshows the aiming hint every 8 seconds until stopped, for
    /// example at 0.2 s, 8.2 s and 16.2 s.
    /// </summary>
    IEnumerator ShowAimingTutorial()
    {
        KillShowAimingTutorialCoroutine();

        yield return new UnityEngine.WaitForSeconds(0.2f);

        while (true)
        {
            Evt.Dispatch("TutorialHideAimingTutorialEvent");
            Evt.Dispatch("TutorialShowAimingTutorialEvent");

            yield return new UnityEngine.WaitForSeconds(8f);
        }
    }

    void KillShowAimingTutorialCoroutine()
    {
        if(_showAimingTutorialCoroutine != null)
        {
            _coroutinesRunner.StopCoroutine(_showAimingTutorialCoroutine);
            _showAimingTutorialCoroutine = null;
        }
    }
    #endregion
}

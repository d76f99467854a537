/*
 * Times a challenge from its start event to its finish event, leaving out time spent paused or out
 * of the game, and reports elapsed whole seconds through Remains. IsDone compares that time
 * against maxMissionTime, passing below or above the limit depending on timeBelowLimit. IsDone
 * stays false until the start event has arrived.
 */
using UnityEngine;

[System.Serializable]
public class TaskMissionTime : Task
{
    public float maxMissionTime = 0;
    public bool timeBelowLimit = true;

    public const string challengeStarted = "ChallengeStarted";
    public const string challengeFinished = "ChallengeFinished";
    public const string challengePaused = "ChallengePaused";
    public const string challengeResumed = "ChallengeResumed";

    public const string gameExit = "GameExit";
    public const string gameResume = "GameResume";

    /// <summary>
    /// timePassed holds banked seconds, and lastTime marks when the running interval began; Remains
    /// adds that interval only while not paused.
    /// </summary>
    private bool paused;
    private float timePassed = 0f;
    private float lastTime;
    private bool started;

    public override void OnEnter()
    {
        Evt.Register(challengeStarted, MissionStart);
        Evt.Register(challengeFinished, MissionFinish);
        Evt.Register(challengePaused, MissionPause);
        Evt.Register(challengeResumed, MissionResumed);
        Evt.Register(gameExit, GameExit);
        Evt.Register(gameResume, GameResume);
    }

    public override void OnExit()
    {
        Evt.Unregister(challengeStarted, MissionStart);
        Evt.Unregister(challengeFinished, MissionFinish);
        Evt.Unregister(challengePaused, MissionPause);
        Evt.Unregister(challengeResumed, MissionResumed);
        Evt.Unregister(gameExit, GameExit);
        Evt.Unregister(gameResume, GameResume);
    }

    public override bool IsDone()
    {
        if (!started)
        {
            return false;
        }

        if (timeBelowLimit)
        {
            return Remains() < maxMissionTime;
        }
        else
        {
            return Remains() > maxMissionTime;
        }
    }

    /// <summary>
    /// started is cleared so IsDone is false until the next start event; the elapsed time itself is
    /// cleared by MissionStart.
    /// </summary>
    public override void Reset(int loop = 0)
    {
        started = false;
        base.Reset();
    }

    private void MissionStart()
    {
        lastTime = Time.time;
        timePassed = 0f;
        started = true;
        paused = false;
    }

    /// <summary>
    /// Banks the last interval and stops the clock as a pause does, so Remains stays at the
    /// finish time.
    /// </summary>
    private void MissionFinish()
    {
        timePassed += Time.time - lastTime;
        paused = true;
    }

    private void MissionPause()
    {
        timePassed += Time.time - lastTime;
        paused = true;
    }

    private void MissionResumed()
    {
        lastTime = Time.time;
        paused = false;
    }

    /// <summary>
    /// Leaving the game banks the running interval and GameResume restarts it, so the gap between
    /// them is not counted. For example, running since 10, exit at 20 and resume at 50 banks 10
    /// seconds and restarts the clock at 50.
    /// </summary>
    private void GameExit()
    {
        if (!paused)
        {
            timePassed += Time.time - lastTime;
        }
    }

    private void GameResume()
    {
        if (!paused)
        {
            lastTime = Time.time;
        }
    }

    /// <summary>
    /// The cast truncates, so 24.9 seconds reads as 24. For example, start at 10, pause at 25,
    /// resume at 40 and finish at 50 gives 15 + 10 = 25.
    /// </summary>
    public override int Remains()
    {
        return paused ? (int)timePassed : (int)(timePassed + Time.time - lastTime);
    }
}

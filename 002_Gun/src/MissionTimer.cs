/*
 * Runs a mission clock as either a stopwatch or a countdown, driven by named global events. Awake
 * publishes the instance through ActiveInstance and registers one handler per event, and OnDestroy
 * undoes both. A start event resets Time and launches the UpdateTimer coroutine, which ticks on
 * each unpaused frame, rewrites the label and sets the animator warning flags. A countdown clamps
 * at zero and invokes its finish callback once. The stop event halts every coroutine on this
 * component, including the countdown sounds.
 */
using System;
using System.Collections;
using UnityEngine;

public class MissionTimer : MonoBehaviour
{
    public const string enableEvent = "MissionTimer.enable";
    public const string disableEvent = "MissionTimer.disable";
    public const string startTimerEvent = "MissionTimer.startTimer";
    public const string startCountdownEvent = "MissionTimer.startCountdown";
    public const string stopTimerEvent = "MissionTimer.stopTimer";

    /// <summary>
    /// A countdown below this many seconds sets the warning flag, so 3.9 s sets it and exactly 4.0
    /// s does not.
    /// </summary>
    private const float timeIsUpAnimTimeThreshold = 4.0f;

    readonly int timeIsUpWarningAnimHash = Animator.StringToHash("TimeIsUpWarning");
    readonly int timeIsUpAnimHash = Animator.StringToHash("TimeIsUp");

    public GameObject content;
    public UILabel secondsLabel;

    public AudioSource threeSecoundsLeftSound;
    public AudioSource twoSecoundsLeftSound;
    public AudioSource oneSecoundLeftSound;
    public AudioSource timesUpSound;

    /// <summary>
    /// Awake sets this to the most recently awakened timer, and any timer's OnDestroy clears it,
    /// even when another instance is still alive.
    /// </summary>
    public static MissionTimer ActiveInstance { get; private set; }
    /// <summary>
    /// Counts up from 0 in stopwatch mode and down from the duration in countdown mode.
    /// </summary>
    public float Time { get; set; }

    private Animator animator;
    private bool countdown;
    /// <summary>
    /// This is cleared after it runs, so the callback fires once even though the loop keeps running
    /// at zero.
    /// </summary>
    private Action onCountdownFinished;

    private void Awake()
    {
        ActiveInstance = this;

        EvtBase<EvtDelegate>.Register(enableEvent, OnEnableTimerEvent);
        EvtBase<EvtDelegate>.Register(disableEvent, OnDisableTimerEvent);
        EvtBase<EvtDelegate>.Register(startTimerEvent, OnStartTimerEvent);
        EvtBase<EvtDelegate<float, Action>>.Register(startCountdownEvent, OnStartCountdownTimerEvent);
        EvtBase<EvtDelegate>.Register(stopTimerEvent, OnStopTimerEvent);

        animator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        ActiveInstance = null;

        EvtBase<EvtDelegate>.Unregister(enableEvent, OnEnableTimerEvent);
        EvtBase<EvtDelegate>.Unregister(disableEvent, OnDisableTimerEvent);
        EvtBase<EvtDelegate>.Unregister(startTimerEvent, OnStartTimerEvent);
        EvtBase<EvtDelegate<float, Action>>.Unregister(startCountdownEvent, OnStartCountdownTimerEvent);
        EvtBase<EvtDelegate>.Unregister(stopTimerEvent, OnStopTimerEvent);
    }

    private void OnEnableTimerEvent() => content.SetActive(true);
    private void OnDisableTimerEvent() => content.SetActive(false);
    /// <summary>
    /// Neither start handler stops a coroutine that is already running, so starting again without
    /// the stop event leaves two loops changing Time.
    /// </summary>
    private void OnStartTimerEvent()
    {
        Time = 0.0f;
        countdown = false;
        StartCoroutine(UpdateTimer());
    }
    private void OnStartCountdownTimerEvent(float duration, Action onCountdownFinished)
    {
        Time = duration;
        countdown = true;
        this.onCountdownFinished = onCountdownFinished;
        StartCoroutine(UpdateTimer());
    }
    private void OnStopTimerEvent() => StopAllCoroutines();

    private IEnumerator UpdateTimer()
    {
        // This skips the frame the event fired in, so the first tick uses the next frame's
        // deltaTime.
        yield return null;
        while (true)
        {
            // While paused, Time, the label and the animator are all left as they are.
            if (!PlayerManager.instance.paused)
            {
                if (countdown)
                {
                    Time -= UnityEngine.Time.deltaTime;
                    // With Time at 0.01 and deltaTime at 0.016, the result is clamped from -0.006
                    // to 0, which triggers the time-is-up branch below.
                    Time = Mathf.Max(Time, 0.0f);

                    animator.SetBool(timeIsUpWarningAnimHash, Time < timeIsUpAnimTimeThreshold);

                    // Once Time reaches zero, this branch repeats every frame and keeps the
                    // time-is-up flag set.
                    if (Time <= 0.0f)
                    {
                        animator.SetBool(timeIsUpAnimHash, true);
                        UpdateLabels();
                        if (onCountdownFinished != null)
                        {
                            onCountdownFinished();
                            onCountdownFinished = null;
                        }
                    }
                    else
                    {
                        animator.SetBool(timeIsUpAnimHash, false);
                    }
                }
                else
                {
                    Time += UnityEngine.Time.deltaTime;
                }
                UpdateLabels();
            }
            yield return null;
        }
    }

    private void UpdateLabels()
    {
        var value = Mathf.Max(Time, 0);
        // Seconds become whole milliseconds by truncation, so 12.3456 s becomes 12345.
        secondsLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore((int)(value * 1000.0f));
    }

    public void Evt_ThreeSecondsLeft()
    {
        StartCoroutine(PlayCountdownSounds());
    }

    private IEnumerator PlayCountdownSounds()
    {
        // One wait object is reused, so the sounds play at 0, 1, 2 and 3 seconds, and the
        // PlayerManager pause does not hold them.
        var waitForseconds = new WaitForSeconds(1f);
        threeSecoundsLeftSound.Play();
        yield return waitForseconds;
        twoSecoundsLeftSound.Play();
        yield return waitForseconds;
        oneSecoundLeftSound.Play();
        yield return waitForseconds;
        timesUpSound.Play();
    }
}

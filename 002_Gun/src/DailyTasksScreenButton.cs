/*
 * Keeps a daily-tasks button in step with DailyTaskManager. On enable it fills the progress ring
 * over 20 frames, then refreshes once a second. Each refresh updates the label when progress
 * changes and glows while a task is unclaimed. Once all tasks are done and claimed, it clears the
 * ring and shows a countdown over a desaturated icon. The ENABLE_GLOWING event can turn the glow
 * off, and SET_ACTIVE shows or hides the button.
 */
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DailyTasksScreenButton : MonoBehaviour
{
    private const int saturated = 1, desaturated = 0;
    private readonly Color saturatedColor = Color.white;
    private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);
    public AlphaIntro timerPanel;
    public UILabel timer, progressLabel;
    public UISprite progressSprite, mainIcon;
    public PulsingGlow glow;
    /// <summary>
    /// -1 never matches a real fraction, so the first refresh always updates.
    /// </summary>
    private float lastFrameProgress = -1f;
    private bool timerWasVisible = true;
    /// <summary>
    /// Cleared by ENABLE_GLOWING with false; while it is false the glow stays off even with
    /// unclaimed tasks.
    /// </summary>
    private bool _glowingEnabled = true;
    
    private int saturationShaderProperty;

    public struct Events
    {
        public const string ENABLE_GLOWING = "DailyTasksScreenButton.ENABLE_GLOWING";
        public const string SET_ACTIVE = "DailyTasksScreenButton.SET_ACTIVE";
    }
    
    private void Awake()
    {
        saturationShaderProperty = Shader.PropertyToID("_Saturation");

        EvtBase<EvtDelegate<bool>>.Register(DailyTasksScreenButton.Events.ENABLE_GLOWING, OnEnableGlowing);
        EvtBase<EvtDelegate<bool>>.Register(DailyTasksScreenButton.Events.SET_ACTIVE, OnSetActive);
    }

    private void OnSetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    private void OnEnableGlowing(bool value)
    {
        _glowingEnabled = value;

        if (!_glowingEnabled)
        {
            glow.isGlowing = false;
        }
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister(DailyTasksScreenButton.Events.ENABLE_GLOWING, OnEnableGlowing);
        EvtBase<EvtDelegate<bool>>.Unregister(DailyTasksScreenButton.Events.SET_ACTIVE, OnSetActive);
    }

    void Start()
    {
    }

    void OnEnable()
    {
        StartCoroutine(AnimateFillCircle());
    }

    private IEnumerator AnimateFillCircle()
    {
        float tasksPercent = DailyTaskManager.Instance.TasksCompletedFraction;
        // i runs from 0 to 19, so the last frame shows 19/20 of the fraction, for example 0.475
        // for 0.5; the first refresh then sets the exact value.
        for (int i = 0; i < 20; ++i)
        {
            progressSprite.fillAmount = (i * tasksPercent / 20f);
            yield return null;
        }

        StartCoroutine(RefreshCoroutine());
    }

    private void RefreshButton()
    {
        var tasksManager = DailyTaskManager.Instance;
        var tasksPercent = tasksManager.TasksCompletedFraction;
        if (!Mathf.Approximately(lastFrameProgress, tasksPercent))
        {
            var tasks = DailyTaskManager.Instance.CurrentTasks;
            // With 4 tasks max is 3: 2 done reads "2 / 3", while 3 or more done clamps to 3 and
            // leaves the label blank.
            var max = tasksManager.CurrentTasks.Count - 1;
            // make sure done is not greater than max
            var done = Mathf.Min(tasksManager.TasksCompleted, tasksManager.CurrentTasks.Count - 1);
            
            progressSprite.fillAmount = tasksPercent;
            if (done != max)
            {
                progressLabel.text = done + " / " + max;
            }
            else
            {
                progressLabel.text = " ";
            }

            // Progress changed, so any countdown left from an earlier all-done state is hidden.
            if (timerWasVisible)
            {
                timerPanel.Hide();
                timerWasVisible = false;
            }
        }

        // Saturation is restored on every tick and lowered again by RefreshTimer while all tasks
        // are done.
        mainIcon.color = saturatedColor;
        mainIcon.material.SetFloat(saturationShaderProperty, saturated);
        if (tasksManager.HasUnclaimedTask)
        {
            if (_glowingEnabled)
            {
                glow.isGlowing = true;
            }
        }
        else
        {
            glow.isGlowing = false;

            if (tasksManager.HasCompletedAllTasks)
            {
                progressSprite.fillAmount = 0;
                RefreshTimer();
            }
        }

        lastFrameProgress = tasksPercent;
    }

    private void RefreshTimer()
    {
        var timeLeftSec = DailyTaskManager.GetTasksTimeLeft();
        // 3725 s gives 1 h, 2 min and 5 s and shows "01:02"; 125 s gives 0 h and shows "02:05".
        long hours = timeLeftSec / 60 / 60;
        long min = timeLeftSec / 60 - (hours * 60);
        long sec = timeLeftSec - (min * 60) - (hours * 60 * 60);
        if (hours > 0)
        {
            timer.text = hours.ToString("00") + ":" + min.ToString("00");
        }
        else
        {
            timer.text = min.ToString("00") + ":" + sec.ToString("00");
        }
        mainIcon.color = desaturatedColor;
        mainIcon.material.SetFloat(saturationShaderProperty, desaturated);

        timerWasVisible = true;
        timerPanel.gameObject.SetActive(true);
    }

    IEnumerator RefreshCoroutine()
    {
        RefreshButton();
        yield return new WaitForSeconds(1);
        // Each run starts a fresh coroutine after one second. Unity stops the chain when the
        // object is disabled, and OnEnable starts it again through AnimateFillCircle.
        StartCoroutine(RefreshCoroutine());
    }
}

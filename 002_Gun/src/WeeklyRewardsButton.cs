/*
 * Drives the menu button that counts down to the next daily reward. When enabled it animates the
 * ring and timer over 21 frames. After that, every 10 seconds it recomputes the time left as 86400
 * minus the seconds since WeeklyRewardsController.CurrentDay. Once that goes negative it shows
 * "00:00", hides the timer panel and enters alert mode (saturated, animated, glowing). Events can
 * turn alert mode off or deactivate the button. Clicking opens the rewards popup, or a no-internet
 * popup when not synced.
 */
using System.Collections;
using UnityEngine;

public class WeeklyRewardsButton : MonoBehaviour
{

    [SerializeField] private UILabel timer;
    [SerializeField] private UISprite circlePercentageSprite;
    [SerializeField] private Animator anim;
    [SerializeField] private AlphaIntro timerPanel;

    private readonly Color saturatedColor = Color.white;
    /// <summary>
    /// SetAlert swaps between this dimmed tint and plain white.
    /// </summary>
    private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);
    /// <summary>
    /// These values feed both the shader's _Saturation float and the _alerted state.
    /// </summary>
    private const int saturated = 1;
    private const int desaturated = 0;
    private UISprite sprite;
    /// <summary>
    /// Ensures timerPanel.Hide runs once per expiry instead of every tick.
    /// </summary>
    private bool timerWasVisible = true;
    private int saturationShaderProperty;
    bool _canUpdate;

    public struct Events
    {
        public const string ENABLE_ALERT_MODE = "DailyRewardController.ENABLE_ALERT_MODE";
        public const string SET_ACTIVE = "DailyRewardController.SET_ACTIVE";
    }

    void Awake()
    {
        sprite = anim.GetComponent<UISprite>();
        saturationShaderProperty = Shader.PropertyToID("_Saturation");
        Evt.Register<bool>(Events.ENABLE_ALERT_MODE, OnEnableAlertMode);
        Evt.Register<bool>(Events.SET_ACTIVE, OnSetActive);
    }

    /// <summary>
    /// -1 matches neither state, so the first tick always calls SetAlert, whether for true or
    /// false.
    /// </summary>
    private int _alerted = -1;
    private bool _alertModeEnabled = true;

    void OnEnable()
    {
        // Resetting on each enable makes the update loop reapply the visual state from scratch.
        _alerted = -1;
        StartCoroutine(OnEnableCoroutine());
    }

    IEnumerator OnEnableCoroutine()
    {
        // The periodic loop starts only after the fill animation has finished.
        yield return StartCoroutine(AnimateFillCircle());
        StartCoroutine(UpdateTimeLeft());
    }

    IEnumerator UpdateTimeLeft()
    {
        while (true)
        {
            if (DailyChallengeController.isSync)
            {
                var timeLeft = (int) GetTimeLeft();
                // Example: 21600 s left (6 h) gives a fill of 1 - 0.25 = 0.75.
                circlePercentageSprite.fillAmount = 1f - timeLeft / 86400f;
                if (timeLeft < 0)
                {
                    timer.text = "00:00";
                    // SetAlert is called only when the state changes. While alert mode is off,
                    // _alerted stays unchanged, so the call is retried each tick.
                    if (_alerted != 1)
                        SetAlert(true);
                    if (timerWasVisible)
                    {
                        timerPanel.Hide();
                        timerWasVisible = false;
                    }
                }
                else
                {
                    // Example: 3725 s gives hour 1, minute 2, second 5 and shows "01:02". Under an
                    // hour the label switches to "MM:SS".
                    int hour = timeLeft / 3600;
                    int minute = (timeLeft / 60) % 60;
                    int second = timeLeft % 60;
                    if (hour > 0)
                        timer.text = hour.ToString("00") + ":" + minute.ToString("00");
                    else
                        timer.text = minute.ToString("00") + ":" + second.ToString("00");
                    if (_alerted != 0)
                        SetAlert(false);
                    // Re-activates the panel on every tick and re-arms the hide guard for the next
                    // expiry.
                    timerPanel.gameObject.SetActive(true);
                    timerWasVisible = true;
                }
            }
            else
            {
                circlePercentageSprite.fillAmount = 0;
                timer.text = "??:??";
            }
            // Because of the 10 s period, the displayed time can lag by up to 10 seconds.
            yield return new WaitForSeconds(10);
        }
    }

    public void OnDestroy()
    {
        Evt.Unregister<bool>(Events.ENABLE_ALERT_MODE, OnEnableAlertMode);
        Evt.Unregister<bool>(Events.SET_ACTIVE, OnSetActive);
    }

    private double GetTimeLeft()
    {
        // Example: 30000 s since the last claim leaves 56400 s.
        return 86400 - (UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now -
                        Gun.Features.DailyRewards.WeeklyRewardsController.CurrentDay).TotalSeconds;
    }

    private void OnSetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    IEnumerator AnimateFillCircle()
    {
        if (!DailyChallengeController.isSync)
        {
            circlePercentageSprite.fillAmount = 0f;
            timer.text = "??:??";
            yield break;
        }
        var timeLeft = (int) GetTimeLeft();
        // The per-frame step is 1/20 of the target. For example, 36000 s left gives a step of 1800
        // s, and frame 20 reaches fill 0.583 and "10:00".
        var second = timeLeft / 20;
        var percentage = (1f - timeLeft / 86400f) / 20f;
        // With no time left the animation is skipped, and UpdateTimeLeft sets the expired state on
        // its first tick.
        if (timeLeft > 0)
        {
            // Runs for 21 frames (0 to 20 inclusive), so the last frame lands exactly on the
            // target.
            for (var i = 0; i <= 20; i++)
            {
                circlePercentageSprite.fillAmount = i * percentage;
                var hour = second * i / 3600;
                var minute = (second * i / 60) % 60;
                var sec = (second * i) % 60;
                if (hour > 0)
                    timer.text = hour.ToString("00") + ":" + minute.ToString("00");
                else
                    timer.text = minute.ToString("00") + ":" + sec.ToString("00");
                yield return null;
            }
        }
    }

    private void OnEnableAlertMode(bool value)
    {
        // Disabling clears the alert at once. Re-enabling does nothing by itself, and the next
        // tick turns the alert back on if time has run out.
        if (!value)
            SetAlert(value);
        _alertModeEnabled = value;
    }

    private void SetAlert(bool value)
    {
        // While alert mode is off, only requests to turn the alert on are ignored.
        if (value && !_alertModeEnabled)
            return;
        // Sets a static flag on GlowFreeBonus, so the glow state is shared with that class.
        GlowFreeBonus.isGlow = value;
        anim.SetBool("Animate", value);
        sprite.color = value ? saturatedColor : desaturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, value ? saturated : desaturated);
        _alerted = value ? saturated : desaturated;
    }

    void OnClick()
    {
        // Without sync the popup's content cannot be trusted, so an informational popup opens
        // instead.
        bool isSync = DailyChallengeController.isSync;
        if (!isSync)
        {
            PopupLoader.PopupDelegate<ConfirmMonit> loader = confirmMonit =>
            {
                confirmMonit.Show(Localization.Get("popupnointernetheader"),
                    Localization.Get("downloadnointernetheader"),
                    false);
            };
            PopupLoader.Instance.GetPopup(loader, null);
            return;
        }
        Gun.Features.DailyRewards.WeeklyRewardsController.DisplayWeeklyRewardsPopup(this.gameObject);
    }
}

/*
 * Shows the countdown from WeaponTrialMissionTimer.TimeUntilNextMission on a challenge button each
 * frame and greys the trial icon while time remains. The ENABLE_ACTIVE_MODE event sets the timer
 * colour and decides whether the icon regains full colour once the countdown ends. The timer panel
 * shows when enabled with time left and is hidden once, through Hide, when the countdown reaches
 * zero.
 */
using UnityEngine;

public class ChallengeButton : MonoBehaviour
{
    public struct Events
    {
        public const string ENABLE_ACTIVE_MODE = "ChallengeButton.ENABLE_ACTIVE_MODE";
    }

    private const int saturated = 1;

    private const int desaturated = 0;

    private readonly Color saturatedColor = Color.white;

    private readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);

    private bool _activeModeEnabled = true;

    public UISprite trialIcon;

    public UILabel timer;

    public AlphaIntro timerPanel;

    /// <summary>
    /// Marks that the last frame had a countdown, so Hide runs only on the frame it reaches zero.
    /// </summary>
    private bool wasActive;

    private int saturationShaderProperty;

    private void Awake()
    {
        saturationShaderProperty = Shader.PropertyToID("_Saturation");
        EvtBase<EvtDelegate<bool>>.Register("ChallengeButton.ENABLE_ACTIVE_MODE", OnEnableActiveMode);
    }

    private void OnEnableActiveMode(bool value)
    {
        _activeModeEnabled = value;
        if (!_activeModeEnabled)
        {
            timer.color = desaturatedColor;
        }
        else
        {
            timer.color = saturatedColor;
        }
    }

    private void OnEnable()
    {
        ((Component)timerPanel).gameObject.SetActive(0 < WeaponTrialMissionTimer.TimeUntilNextMission);
        // Calling Update directly fills the label at once rather than a frame later.
        Update();
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister("ChallengeButton.ENABLE_ACTIVE_MODE", OnEnableActiveMode);
    }

    private void Update()
    {
        long num = WeaponTrialMissionTimer.TimeUntilNextMission;
        if (0 < num)
        {
            // For example, 3725 gives 1 hour, 2 minutes and 5 seconds.
            long hours = num / 60 / 60;
            long minutes = num / 60 - hours * 60;
            long seconds = num - minutes * 60 - hours * 60 * 60;
            // Hours and minutes show when an hour or more remains; below that, minutes and
            // seconds.
            if (0 < hours)
            {
                timer.text = hours.ToString("00") + ":" + minutes.ToString("00");
            }
            else
            {
                timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
            }
            wasActive = true;
            ((Component)timerPanel).gameObject.SetActive(true);
            trialIcon.color = desaturatedColor;
        }
        else
        {
            if (wasActive)
            {
                timerPanel.Hide();
            }
            wasActive = false;
            timer.text = "00:00";
            if (_activeModeEnabled)
            {
                trialIcon.color = saturatedColor;
            }
        }
    }
}

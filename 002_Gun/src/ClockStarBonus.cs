/*
 * Shows the star bonus countdown and, once it ends, the stars collected out of 12, and drives the
 * shared glow flag and icon saturation from the same check. Update runs the countdown every frame,
 * and the static unlockBox flag forces it to zero. EndTime handles the finished state for both
 * Update and UpdateStarCounter. A static Instance points at the live component from Awake until
 * OnDestroy.
 */
using UnityEngine;

public class ClockStarBonus : MonoBehaviour
{
    public UILabel timer;
    public UILabel starsCounter;
    public AlphaIntro timerPanel;

    private bool _isEndTime = false;
    public static bool unlockBox = false;

    public static ClockStarBonus Instance;
    /// <summary>
    /// Lets EndTime hide the timer panel only once per switch to the finished state instead of on
    /// every frame; the running branch sets it back.
    /// </summary>
    private bool timerWasVisible = true;
    
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

	void Start ()
    {
        UpdateStarCounter();
	}
		
	void Update ()
    {            
        long timeNow = StarBonusTimeManager.TimeUntilNextBonus;

        if (unlockBox)
            timeNow = 0;

        if (timeNow > 0)
        {
            _isEndTime = false;
            // Splits seconds into hours, minutes and seconds: 3725 gives 1, 2 and 5, shown as
            // 01:02 because seconds are dropped whenever hours are present.
            long hour = timeNow / 60 / 60;
            long minutes = (timeNow / 60) - (hour * 60);
            long seconds = (timeNow) - (minutes * 60) - (hour * 60 * 60);

            timerPanel.gameObject.SetActive(true);
            timerWasVisible = true;

            if (hour > 0)
            {
                timer.text = hour.ToString("00") + ":" + minutes.ToString("00");
            }
            else
            {
                timer.text = minutes.ToString("00") + ":" + seconds.ToString("00");
            }
            
            starsCounter.text = string.Empty;
            GlowStarBonus.isGlow = false;
            // Runs every frame while counting, keeping the icon grey and the glow off until the
            // timer ends.
            IconStarBonus.Desaturate();
        }
        else
        {
            EndTime();            
        }
	}

    public void UpdateStarCounter()
    {
        long timeNow = StarBonusTimeManager.TimeUntilNextBonus;
        if (timeNow <= 0)
        {
            EndTime();
        }
    }

    void EndTime()
    {
        if (timerWasVisible)
        {
            timerWasVisible = false;
            timerPanel.Hide();
        }
        IconStarBonus.Saturate();
        _isEndTime = true;
        // The counter clamps at 12: above 12 shows 12 / 12 and turns the glow on, 1 to 11 shows
        // the count without glow, and zero or less shows 0 / 12.
        if (StarBonusManager.starsInBox < 12 && StarBonusManager.starsInBox > 0)
        {
            starsCounter.text = SetCellectStarTxt(StarBonusManager.starsInBox);
            GlowStarBonus.isGlow = false;
        }
        else if (StarBonusManager.starsInBox >= 12)
        {
            starsCounter.text = SetCellectStarTxt(12);
            GlowStarBonus.isGlow = true;
        }
        else
        {
            starsCounter.text = SetCellectStarTxt(0);
            GlowStarBonus.isGlow = false;
        }
    }

    private string SetCellectStarTxt(int i = 0)
    {
        string str = i.ToString() + " / " + 12;
        return str;
    }    	
}

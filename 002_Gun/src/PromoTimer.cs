/*
 * Counts down a promotion's remaining time on either an NGUI UILabel or a uGUI Text. A SetTimer
 * overload stores the start time, duration, target label, display mode, prefix and finish
 * callback, then starts the UpdateTimer coroutine. That coroutine recomputes the remaining time
 * from DailyChallengeController.localTime twice a second and writes it through DisplayTimeLeft.
 * When the time reaches zero, the coroutine ends and invokes the callback once. Only one coroutine
 * handle is kept in _timerCoroutine; KillTimer stops it and blanks the label, and disabling or
 * destroying the component stops it and drops the callback.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class PromoTimer : MonoBehaviour 
{
	public enum DisplayMode
	{
		digital,
		labeled
	}

	/* private vars */
	private Coroutine _timerCoroutine = null;

	/// <summary>
	/// Remaining time is start plus duration minus localTime, so both values must use the same
	/// units as DailyChallengeController.localTime; DisplayTimeLeft treats the result as seconds.
	/// </summary>
	private long _promotionStartTime;
	private int 	 _promotionDuration;

	/// <summary>
	/// Only one target is drawn per update: DisplayTimeLeft prefers the uGUI Text whenever it is
	/// set, while KillTimer blanks whichever references are non-null.
	/// </summary>
	private UILabel _timeDisplayNgui	= null;
    private Text _timeDisplayUgui    = null;
    private DisplayMode _displayMode;
	private string _prefix;

	private System.Action _onFinishedHandler = null;

	/// <summary>
	/// Clearing the handler means a countdown cannot report completion after the component is
	/// switched off.
	/// </summary>
	public void OnDisable()
	{
		KillTimerCoroutine();
		_onFinishedHandler = null;
	}

	public void OnDestroy()
	{
		KillTimerCoroutine();
		_onFinishedHandler = null;
	}

	public void SetTimer(long promotionStartTime, int promotionDuration, UILabel timeDisplay, DisplayMode mode, System.Action onFinished = null, string prefix = "")
	{
		_promotionStartTime = promotionStartTime;
		_promotionDuration = promotionDuration;

		_timeDisplayNgui = timeDisplay;
		_displayMode = mode;

		_onFinishedHandler = onFinished;
		_prefix = prefix;

		//Kill timer if it was running
		KillTimerCoroutine();

		_timerCoroutine = StartCoroutine(UpdateTimer()) ;
	}

    /// <summary>
    /// This overload does not call KillTimerCoroutine itself. The first step of UpdateTimer runs
    /// inside StartCoroutine before _timerCoroutine is reassigned, and that step stops the
    /// previously stored coroutine.
    /// </summary>
    public void SetTimer(long promotionStartTime, int promotionDuration, Text timeDisplay, DisplayMode mode, System.Action onFinished = null, string prefix = "")
    {
        _promotionStartTime = promotionStartTime;
        _promotionDuration = promotionDuration;

        _timeDisplayUgui = timeDisplay;
        _displayMode = mode;

        _onFinishedHandler = onFinished;
        _prefix = prefix;

        _timerCoroutine = StartCoroutine(UpdateTimer());
    }

    public void KillTimer()
	{
		KillTimerCoroutine();

        if (_timeDisplayUgui != null)
        {
            _timeDisplayUgui.text = string.Empty;
        }
		if (_timeDisplayNgui != null) 
		{
			_timeDisplayNgui.text = string.Empty;
		}
	}

	/// <summary>
	/// The remaining time is computed before the half-second wait and tested after it, so the
	/// clamped zero stays on screen for one wait before the finish callback runs.
	/// </summary>
	IEnumerator UpdateTimer()
	{
		KillTimerCoroutine();

		while (true)
		{			
			long currTime	= DailyChallengeController.localTime;
			long timeLeft	= _promotionStartTime + _promotionDuration - currTime;

			DisplayTimeLeft(timeLeft <= 0 ? 0 : timeLeft);

			yield return new WaitForSeconds(0.5f);
						
			if(timeLeft <= 0)
			{
				// Cleared before the handler, which may start a new countdown and store it here.
				_timerCoroutine = null;

				//Call promotion has run out
				if(_onFinishedHandler != null)
				{
					_onFinishedHandler.Invoke();
				}

				yield break;
			}
		}
	}

	/// <summary>
	/// Labeled mode shows hours and minutes only when more than one hour remains; for example, 3725
	/// s gives "1h 2min", and otherwise it shows minutes and seconds. Digital mode always gives
	/// zero-padded H:M:S, so 3725 s gives "01:02:05". Hours are not wrapped at 24.
	/// </summary>
	void DisplayTimeLeft(long timeLeftSeconds)
	{
        if (_timeDisplayUgui != null)
        {
            if (_displayMode == PromoTimer.DisplayMode.labeled)
            {
                if ((float)timeLeftSeconds / 3600f > 1f)
                {
                    _timeDisplayUgui.text = _prefix + string.Format("{00}", timeLeftSeconds / 3600) + "h " + string.Format("{00}", ((timeLeftSeconds / 60) % 60)) + "min";
                }
                else
                {
                    _timeDisplayUgui.text = _prefix + string.Format("{00}", ((timeLeftSeconds / 60) % 60)) + "min " + string.Format("{00}", timeLeftSeconds % 60) + "s";
                }
            }
            else if (_displayMode == PromoTimer.DisplayMode.digital)
            {
                _timeDisplayUgui.text = _prefix + string.Format("{0:00}:{1:00}:{2:00}", timeLeftSeconds / 3600, (timeLeftSeconds / 60) % 60, timeLeftSeconds % 60);
            }
        }
        else if (_timeDisplayNgui != null)
        {
            if (_displayMode == PromoTimer.DisplayMode.labeled)
            {
                if ((float)timeLeftSeconds / 3600f > 1f)
                {
                    _timeDisplayNgui.text = _prefix + string.Format("{00}", timeLeftSeconds / 3600) + "h " + string.Format("{00}", ((timeLeftSeconds / 60) % 60)) + "min";
                }
                else
                {
                    _timeDisplayNgui.text = _prefix + string.Format("{00}", ((timeLeftSeconds / 60) % 60)) + "min " + string.Format("{00}", timeLeftSeconds % 60) + "s";
                }
            }
            else if (_displayMode == PromoTimer.DisplayMode.digital)
            {
                _timeDisplayNgui.text = _prefix + string.Format("{0:00}:{1:00}:{2:00}", timeLeftSeconds / 3600, (timeLeftSeconds / 60) % 60, timeLeftSeconds % 60);
            }
        }
	}

	/// <summary>
	/// A null handle is skipped and the field is reset either way, so repeated calls do nothing
	/// extra.
	/// </summary>
	private void KillTimerCoroutine()
	{
		if(_timerCoroutine != null)
		{
			StopCoroutine(_timerCoroutine);
		}
		_timerCoroutine = null;
	}
}

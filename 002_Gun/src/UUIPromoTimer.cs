/*
 * Counts down to promotion start plus duration, measured against
 * DailyChallengeController.localTime. Every half second it writes the remaining seconds into a
 * Text as a clock or as labelled units. When the count reaches zero, the optional callback runs
 * once. Disabling or destroying the component stops the countdown and drops the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UUIPromoTimer : MonoBehaviour
{
	private Coroutine _timerCoroutine;
	private long _promotionStartTime;
	private int _promotionDuration;
	private Text _timeDisplay;
	private DisplayMode _displayMode;
	private string _prefix;
	private Action _onFinishedHandler;

	public enum DisplayMode
	{
		digital,
		labeled
	}

	/// <summary>
	/// Dropping the handler means a stopped timer can never invoke it later.
	/// </summary>
	public void OnDisable ()
	{
		KillTimerCoroutine ();
		_onFinishedHandler = null;
	}

	public void OnDestroy ()
	{
		KillTimerCoroutine ();
		_onFinishedHandler = null;
	}

	public void SetTimer (long promotionStartTime, int promotionDuration, Text timeDisplay, DisplayMode mode, Action onFinished = null, string prefix = "")
	{
		_promotionStartTime = promotionStartTime;
		_promotionDuration = promotionDuration;
		_timeDisplay = timeDisplay;
		_displayMode = mode;
		_onFinishedHandler = onFinished;
		_prefix = prefix;
		// StartCoroutine runs UpdateTimer up to its first yield, where it stops the previous
		// coroutine still stored here; only then is the new one stored.
		_timerCoroutine = StartCoroutine (UpdateTimer ());
	}

	public void KillTimer ()
	{
		KillTimerCoroutine ();

		if (_timeDisplay != null) {
			_timeDisplay.text = string.Empty;
		}
	}

	private IEnumerator UpdateTimer ()
	{
		KillTimerCoroutine ();
		long resetTime;
		long currentTimeLeft;
		while (true) {
			resetTime = DailyChallengeController.localTime;
			currentTimeLeft = _promotionStartTime + _promotionDuration - resetTime;

			// Expired time shows as zero, and the loop waits one more half second before ending.
			if (currentTimeLeft > 0) {
				DisplayTimeLeft (currentTimeLeft);
			} else {
				DisplayTimeLeft (0);
			}

			yield return new WaitForSeconds (0.5f);

			if (currentTimeLeft <= 0) {
				break;
			}
		}

		// Cleared before the handler, which may start a new timer and store its coroutine here.
		_timerCoroutine = null;

		if (_onFinishedHandler != null) {
			_onFinishedHandler ();
		}
	}

	private void DisplayTimeLeft (long timeLeftSeconds)
	{
		if (_timeDisplay == null) {
			return;
		}

		if (_displayMode == DisplayMode.labeled) {
			// In labeled mode, 5400 s shows as "1h 30min" and 125 s shows as "2min 5s".
			if ((timeLeftSeconds / 3600f) > 1f)
				_timeDisplay.text = _prefix + string.Format ("{00}", timeLeftSeconds / 3600) + "h " + string.Format ("{00}", timeLeftSeconds / 60 % 60) + "min";
			else
				_timeDisplay.text = _prefix + string.Format ("{00}", timeLeftSeconds / 60 % 60) + "min " + string.Format ("{00}", timeLeftSeconds % 60) + "s";
		} else if (_displayMode == DisplayMode.digital) {
			// 3725 s becomes "01:02:05".
			_timeDisplay.text = _prefix + string.Format ("{0:00}:{1:00}:{2:00}", timeLeftSeconds / 3600, (timeLeftSeconds / 60) % 60, timeLeftSeconds % 60);
		}
	}

	private void KillTimerCoroutine ()
	{
		if (_timerCoroutine != null) {
			StopCoroutine (_timerCoroutine);
		}

		_timerCoroutine = null;
	}
}

/*
 * Plays a countdown animation on request in shooting-range and PvP sniper missions, and hides
 * itself in any other mission type.
 */
using UnityEngine;

public class HUDCountdown : MonoBehaviour
{
	public struct Events
	{
		public const string START_COUNTDOWN = "HUDCountdown.START_COUNTDOWN";
		public const string COUNTDOWN_FINISHED = "HUDCountdown.COUNTDOWN_FINISHED";
	}

	private Animation _animation;

	private int waveCompletedAnimHash;
	private int nextWaveAnimHash;


	void Start ()
	{
		_animation = GetComponent<Animation>();

		if (ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.shootingRange 
			&& ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper )
		{
			// Only the object is deactivated here; Start continues, so the event listeners below
			// are still registered.
			gameObject.SetActive(false);
		}

		Evt.Register(Events.START_COUNTDOWN, OnStartCountdown);
		Evt<bool>.Register("PlayerManager.MISSION_PAUSED", OnMissionPaused);
	}

	private void OnMissionPaused(bool value)
	{
		if (value)
		{
			// Setting the clip speed to 0 freezes the countdown in place, and 1 resumes it from
			// the same frame.
			_animation[_animation.clip.name].speed = 0;
		}
		else
		{
			_animation[_animation.clip.name].speed = 1;
		}
	}

	private void OnStartCountdown ()
	{
		_animation.Play();
	}

	/// <summary>
	/// Announces that the countdown has finished, then hides the countdown display.
	/// </summary>
	private void Evt_OnCountdownFinished ()
	{
		Evt.Dispatch(Events.COUNTDOWN_FINISHED);
		this.gameObject.SetActive(false);
	}

	private void OnDestroy ()
	{
		Evt.Unregister(Events.START_COUNTDOWN, OnStartCountdown);
		Evt<bool>.Unregister("PlayerManager.MISSION_PAUSED", OnMissionPaused);
	}
}

/*
 * While enabled, shows a running "+points" total with the reason of the latest ADD_SCORE event.
 * Each event adds its value and restarts a 3 second timer. When the timer ends, both labels clear
 * and the total resets, e.g. 50 then 25 within 3 s shows "+75".
 */
using UnityEngine;
using UnityHelpers;

public class PvPScoreNotificationManager : MonoBehaviour {
	#region Public Fields
	private bool isShowing;
	#endregion

	#region Private Fields
	private const float NOTIFICATION_TIME = 3f;

	[SerializeField]
	private UILabel score;
	[SerializeField]
	private UILabel reason;

	private Sequence seq;
	private int currentPoints;
	private Animator anim;
	#endregion

	#region Public Methods
	void OnEnable() {
		currentPoints = 0;
		EvtBase<EvtDelegate<string , int>>.Register(Events.ADD_SCORE, AddScoreToShow);
	}

	void OnDisable() {
		EvtBase<EvtDelegate<string , int>>.Unregister(Events.ADD_SCORE, AddScoreToShow);
	}

	void AddScoreToShow(string desc, int val) {
		// Aborting the pending hide restarts the 3 second countdown.
		if (seq != null) {
			seq.Abort();
		}
		seq = Delayed.Call(NOTIFICATION_TIME, HideNotification);
		currentPoints += val;
		score.text = "+" + currentPoints.ToString() + "  ";
		reason.text = desc.ToUpper();
	}

	void HideNotification() {
		seq = null;
		currentPoints = 0;
		score.text = string.Empty;
		reason.text = string.Empty;
	}
	#endregion

	public struct Events {
		public const string ADD_SCORE = "KillNotificationManager.AddScoreToShow";
		public const string HIDE_SCORE = "KillNotificationManager.HideScores";
	}
}

/*
 * Pops up a score or "miss!" label for shooting-range target hits, while enabled by event. Only
 * one pop-up animation plays at a time, and scores arriving meanwhile are queued. Each call to
 * OnShowAnimationFinished releases the lock and plays the next queued score.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShootingRangeScoreIndicator : MonoBehaviour 
{
	public const string enableEvent = "ShootingRangeScoreIndicator.enable";
	public const string disableEvent = "ShootingRangeScoreIndicator.disable";

	public UILabel scoreLabel;
	public UILabel scoreOutlineLabel;

	Animator animator;
	bool animationInProgress = false;
	readonly int hitAnimHash = Animator.StringToHash("Hit");
	readonly int missAnimHash = Animator.StringToHash("Miss");

	Queue<int> queuedScores = new Queue<int>();

	void Awake()
	{
		animator = GetComponent<Animator>();

		Evt.Register(enableEvent, OnEnableEvent);
		Evt.Register(disableEvent, OnDisableEvent);
	}

	void OnDestroy()
	{
		Evt.Unregister(enableEvent, OnEnableEvent);
		Evt.Unregister(disableEvent, OnDisableEvent);

		Evt<float, GameObject, string>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);        
	}

	void OnEnableEvent()
	{
		// Hit events reach this indicator only between the enable and disable events.
		Evt<float, GameObject, string>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);
	}

	void OnDisableEvent()
	{
		Evt<float, GameObject, string>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetHit);
	}

	void OnTargetHit(float score, GameObject target, string shooterID)
	{
		// The score is floored, so 2.7 shows "+2" and 0.4 becomes 0, which shows as a miss.
		Show(Mathf.FloorToInt(score));
	}

	void Show(int score)
	{
		if( !animationInProgress )
		{
			animationInProgress = true;
			if( score > 0 )
			{
				animator.SetTrigger(hitAnimHash);
				string text = "+" + score;
				scoreOutlineLabel.text = text;
				scoreLabel.text = text;
			}
			else
			{
				animator.SetTrigger(missAnimHash);
				string text = "miss!";
				scoreOutlineLabel.text = text;
				scoreLabel.text = text;
			}
		}
		else
		{
			// Scores that arrive while a pop-up is playing wait here in arrival order.
			queuedScores.Enqueue(score);
		}
	}

	public void OnShowAnimationFinished()
	{
		// Unless this method is called, animationInProgress stays true and every later score stays
		// queued.
		animationInProgress = false;

		if( queuedScores.Count > 0 )
		{
			int score = queuedScores.Dequeue();
			Show(score);
		}
	}
}

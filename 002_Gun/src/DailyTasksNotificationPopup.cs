/*
 * Shows daily-task notifications one at a time through an Animator and queues any descriptions
 * that arrive while one is on screen. Show sets the label and fires the Show trigger. The animator
 * calls back at the end of the intro, which reports analytics, and at the end of the outro, which
 * hides the object, reports the close and then displays the next queued description.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;
using UnityHelpers;
using Object = UnityEngine.Object;

public sealed class DailyTasksNotificationPopup : AbstractPopup
{
	public UILabel descriptionLabel;

	private AudioSource taskCompletedSound;

	private Animator animator;

	private readonly int showAnimHash = Animator.StringToHash("Show");

	private bool isShowing;

	private LinkedList<string> queue = new LinkedList<string>();

	private void Awake()
	{
		animator = GetComponent<Animator>();
		taskCompletedSound = GetComponent<AudioSource>();
	}

	public void Show(string description)
	{
		// If the base refuses the popup, the description is dropped, not queued.
		if (!base.Show(false))
		{
			return;
		}

		if (!isShowing)
		{
			isShowing = true;
			descriptionLabel.text = description;
			gameObject.SetActive(true);
			NGUIHelpers.RefreshPanelForGameObject(gameObject);

			animator.SetTrigger(showAnimHash);
		}
		else
		{
			queue.AddLast(description);
		}
	}

	public override void Hide()
	{
	}

	// animation callbacks
	public void OnShowAnimFinished()
	{
		OnIntroFinish();
	}

	public void OnHideAnimFinished()
	{
		OnOutroFinish();
	}

	// animation events
	public void PlayTaskCompletedSoundAnimevent()
	{
		taskCompletedSound.Play();
	}

	protected override void OnIntroFinish()
	{
		ReportPopupToAnalytics(GetType().Name);
	}

	protected override void OnOutroFinish()
	{
		gameObject.SetActive(false);

		NGUIHelpers.RefreshPanelForGameObject(gameObject);

		ReportPopupClosedToAnalytics(GetType().Name);
		UnregisterThisPopupDisplayed();
		ShowQueuedPopupIfNeeded();

		// Cleared before draining the queue so that the Show call below takes the display branch
		// instead of queueing the same description again.
		isShowing = false;

		if (queue.Count > 0)
		{
			var description = queue.First.Value;
			Show(description);
			queue.RemoveFirst();
		}
	}
}

/*
 * Base popup with a title, a message and an optional clip that plays forward to open and backward
 * to close. Show runs the base queueing check and, when it passes, sets the texts and opens the
 * popup; once the intro finishes the current title is reported. After the outro the close is
 * reported, the title resets and the next queued popup is shown. _currTitle carries the title
 * between these steps.
 */
using UnityEngine;
using UnityHelpers;

public class SimpleMonit : AbstractPopup
{
	[SerializeField]
	protected UILabel title;

	[SerializeField]
	protected UILabel message;

	public AnimationClip animationClip;

	/// <summary>
	/// Title as the caller passed it, before upper-casing; it is the value sent with the open and
	/// close reports.
	/// </summary>
	private string _currTitle;

	protected virtual void Awake()
	{
		DontReport("SimpleMonit");
		DontReport("ConfirmMonit");
	}

	public void SetTitle(string text)
	{
		if (title != null)
		{
			// Null or empty text loads the localized default header and sets that through this
			// same method instead.
			if (string.IsNullOrEmpty(text))
			{
				SetDefaultTitle();
				return;
			}
			title.text = text.ToUpper();
			_currTitle = text;
		}
	}

	public void SetMessage(string text)
	{
		if (message != null)
		{
			if (string.IsNullOrEmpty(text))
			{
				SetDefaultMessage();
			}
			else
			{
				message.text = text;
			}
		}
	}

	protected virtual void ShowPopup()
	{
		if (animationClip != null)
		{
			UIClipAnimation uIClipAnimation = base.gameObject.SafeComponent<UIClipAnimation>();
			// Plays the clip forward over a 0 to 1.2 range; Hide uses the same range backwards.
			uIClipAnimation.SetAnimationParams(animationClip, base.gameObject, 0f, 1.2f, playBackwards: false);
			uIClipAnimation.OnFinished = delegate
			{
				base.gameObject.SetActive(value: true);
				NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
				OnIntroFinish();
			};
			uIClipAnimation.Play();
		}
		else
		{
			base.gameObject.SetActive(value: true);
			NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
			OnIntroFinish();
		}
	}

	public virtual void Show()
	{
		if (Show(enqueue: false))
		{
			ShowPopup();
			// Defaults are set after ShowPopup; with no clip the intro report has already run by
			// then, using the previous _currTitle.
			SetDefaultTitle();
			SetDefaultMessage();
		}
	}

	public virtual void Show(string title, string message, bool queue = false)
	{
		if (Show(queue, title, message, queue))
		{
			SetMessage(message);
			// Texts are set before ShowPopup because, with no clip, OnIntroFinish reports
			// _currTitle at once.
			SetTitle(title);
			ShowPopup();
		}
	}

	public override void Hide()
	{
		if (animationClip != null)
		{
			UIClipAnimation uIClipAnimation = base.gameObject.SafeComponent<UIClipAnimation>();
			uIClipAnimation.SetAnimationParams(animationClip, base.gameObject, 0f, 1.2f, playBackwards: true);
			uIClipAnimation.OnFinished = delegate
			{
				base.gameObject.SetActive(value: false);
				NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
				OnOutroFinish();
			};
			uIClipAnimation.Play();
		}
		else
		{
			base.gameObject.SetActive(value: false);
			NGUIHelpers.RefreshPanelForGameObject(base.gameObject);
			OnOutroFinish();
		}
	}

	protected override void OnIntroFinish()
	{
		ReportPopupToAnalytics(_currTitle);
	}

	protected override void OnOutroFinish()
	{
		// The close is reported before the title resets, so it carries the title that was shown.
		ReportPopupClosedToAnalytics(_currTitle);
		SetDefaultTitle();
		UnregisterThisPopupDisplayed();
		// Runs last, after this popup is unregistered, so the next queued popup can pass the
		// queueing check.
		AbstractPopup.ShowQueuedPopupIfNeeded();
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams != null && showParams.Length == 3)
		{
			// Elements follow Show's order: title, message, queue.
			Show(showParams[0] as string, showParams[1] as string, (bool)showParams[2]);
		}
	}

	private void SetDefaultTitle()
	{
		SetTitle(Localization.Get("InfoPopupHeader", unusedTextAsDefault: true));
	}

	private void SetDefaultMessage()
	{
		SetMessage(Localization.Get("operationInProgressDescription", unusedTextAsDefault: true));
	}
}

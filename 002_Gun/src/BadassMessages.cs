using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;
using Action = UnityHelpers.Action;

/// <summary>
/// Shows short animated labels in response to named events, one at a time. Start registers one
/// closure per MessageLink; firing its event adds the link to a queue, unless a message is already
/// showing. Update picks the queued link with the highest priority, drops the rest, aborts any
/// running animations and plays a fade-and-scale-in, a hold and a fade-out on that link's label.
/// </summary>
public class BadassMessages : MonoBehaviour
{
	[Serializable]
	public class MessageLink
	{
		public UILabel sprite;

		public int priority;

		public float showAdditionalTime;

		public string eventName = string.Empty;

		public float animationScale = 1f;
	}

	[SerializeField]
	public MessageLink[] events;

	/// <summary>
	/// Keeps the exact delegate instances so that OnDestroy can unregister the same ones that Start
	/// registered.
	/// </summary>
	private Dictionary<MessageLink, EvtDelegate> delegates = new Dictionary<MessageLink, EvtDelegate>();

	private List<MessageLink> queue = new List<MessageLink>();

	private bool IsShowing;

	private List<Action> currentActions = new List<Action>(2);

	private void Start()
	{
		MessageLink[] array = events;
		for (int i = 0; i < array.Length; i++)
		{
			MessageLink _link = array[i];
			EvtDelegate evtDelegate = delegate
			{
				Queue(_link);
			};
			delegates.Add(_link, evtDelegate);
			EvtBase<EvtDelegate>.Register(_link.eventName, evtDelegate);
		}
	}

	private void OnDestroy()
	{
		foreach (MessageLink key in events)
		{
			if (delegates.ContainsKey(key))
			{
				EvtBase<EvtDelegate>.Unregister(key.eventName, delegates[key]);
			}
		}
		delegates = null;
	}

	private void Queue(MessageLink link)
	{
		// Requests that arrive while a message is showing are dropped, not kept for later.
		if (!IsShowing)
		{
			queue.Add(link);
		}
	}

	private void Update()
	{
		if (IsShowing)
		{
			return;
		}
		MessageLink messageLink = null;
		if (queue.Count > 0)
		{
			foreach (MessageLink item in queue)
			{
				// The comparison is strict, so on equal priority the earliest queued link wins.
				if (messageLink == null || item.priority > messageLink.priority)
				{
					messageLink = item;
				}
			}
		}
		if (messageLink == null)
		{
			return;
		}
		queue.Clear();
		foreach (Action currentAction in currentActions)
		{
			currentAction.Abort();
		}
		currentActions.Clear();
		IsShowing = true;
		// Durations shrink as animationScale grows: with a scale of 2 and showAdditionalTime of
		// 0.5, the fade-in is 0.1 s, the hold 0.675 s and the fade-out 0.075 s.
		float fadeInDuration = 0.2f / messageLink.animationScale;
		float holdDuration = 0.35f / messageLink.animationScale + messageLink.showAdditionalTime;
		float duration = 0.15f / messageLink.animationScale;
		UILabel sprite = messageLink.sprite;
		// IsShowing is cleared after fade-in plus hold, before the fade-out ends, so a new message
		// can start and abort the label that is still fading out.
		Sequence releaseAllAction = new Sequence(new DelayTime(fadeInDuration + holdDuration), new Call(delegate
		{
			IsShowing = false;
		}));
		releaseAllAction.Start(sprite.gameObject);
		sprite.alpha = 0f;
		sprite.gameObject.SetActive(true);
		Vector3 originalSpriteScale = sprite.transform.localScale;
		sprite.transform.localScale = Vector3.zero;
		Sequence sequence = new Sequence(new Simultaneity(new FadeUIWidgetTo(1f, fadeInDuration), new EaseExponentialOut(new ScaleTo(originalSpriteScale, fadeInDuration, true))), new DelayTime(holdDuration), new FadeUIWidgetTo(0f, duration), new Call(delegate
		{
			sprite.gameObject.SetActive(false);
		}));
		// When aborted, the label's scale is restored and the label is hidden, so an interrupted
		// animation does not leave it shrunk or visible.
		sequence.onAbort = (Action.OnAbortDelegate)delegate
		{
			sprite.transform.localScale = originalSpriteScale;
			sprite.gameObject.SetActive(false);
		};
		sequence.Start(sprite.gameObject);
		currentActions.Add(releaseAllAction);
		currentActions.Add(sequence);
	}
}

/*
 * Keeps an in-match feed of kill, boost and disconnect messages. Each event enqueues a message
 * object, redraws the labels, and schedules removal of the oldest message two seconds later.
 * Labels show the queue oldest first, and any labels beyond the queue length are blanked. The
 * queue and the event subscriptions are created on enable and dropped on disable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class PvPNotificationManager : MonoBehaviour
{
	public struct Events
	{
		public const string PLAYER_KILLED_PLAYER = "PlayerKilledPlayer";
		public const string PLAYER_TOOK_BOOST = "PlayerTakeBoost";
		public const string PLAYER_DISCONNECTED = "PlayerDisconnected";
		public const string HIDE_NOTIFIER = "HideNotifier";
	}

	/// <summary>
	/// Lifetime of each message in seconds; each enqueue schedules exactly one dequeue after this
	/// delay.
	/// </summary>
	private const float NOTIFICATION_TIME = 2.0f;

	[SerializeField] private List<UILabel> entriesGO = null;

	private Queue<NotificationMessage> notificationEntries;
	private List<UnityHelpers.Sequence> notificationSequences;

	private void OnEnable()
	{
		// Recreated on each enable, so messages from an earlier enable are not carried over.
		notificationEntries = new Queue<NotificationMessage>();
		notificationSequences = new List<UnityHelpers.Sequence>();
		Evt<string, string, bool>.Register(Events.PLAYER_KILLED_PLAYER, PlayerKilledPlayer);
		Evt<string, string>.Register(Events.PLAYER_TOOK_BOOST, PlayerTakeBoost);
		Evt<string>.Register(Events.PLAYER_DISCONNECTED, PlayerDisconnected);
		Evt.Register(Events.HIDE_NOTIFIER, HideNotifier);
		HideNotifier();
	}

	private void OnDisable()
	{
		notificationSequences.Clear();
		notificationEntries.Clear();
		Evt<string, string, bool>.Unregister(Events.PLAYER_KILLED_PLAYER, PlayerKilledPlayer);
		Evt<string, string>.Unregister(Events.PLAYER_TOOK_BOOST, PlayerTakeBoost);
		Evt<string>.Unregister(Events.PLAYER_DISCONNECTED, PlayerDisconnected);
		Evt.Unregister(Events.HIDE_NOTIFIER, HideNotifier);
		foreach (var sequence in notificationSequences)
		{
			sequence.Abort();
		}
	}

	private void PlayerDisconnected(string playerWhoWasDisconnected)
	{
		DisconnectedPlayer disconnectedPlayer = new DisconnectedPlayer(playerWhoWasDisconnected);
		notificationEntries.Enqueue(disconnectedPlayer);
		NotificationStateHasBeenChanged();
	}

	private void PlayerKilledPlayer(string playerWhoKilled, string playerWhoWasKilled, bool wasHeadshot = false)
	{
		LocalKillEntry localKillEntry = new LocalKillEntry(playerWhoKilled, playerWhoWasKilled, wasHeadshot);
		notificationEntries.Enqueue(localKillEntry);
		NotificationStateHasBeenChanged();
	}

	private void PlayerTakeBoost(string who, string what)
	{
		PlayerTookBoost playerTookBoost = new PlayerTookBoost(who, what);
		notificationEntries.Enqueue(playerTookBoost);
		NotificationStateHasBeenChanged();
	}

	private void NotificationStateHasBeenChanged()
	{
		RefreshNotifications();
		// The timer dequeues whatever is oldest, not the message just added. For example, messages
		// added at 0, 0.5 and 1 s leave at 2, 2.5 and 3 s.
		Delayed.Call(NOTIFICATION_TIME, () =>
		{
			// Guards against an empty queue, for example when it was cleared on disable before the
			// timer fired.
			if (notificationEntries != null && notificationEntries.Count > 0)
			{
				notificationEntries.Dequeue();
			}
			RefreshNotifications();
		});
	}

	private void HideNotifier()
	{
		// Blanks only as many labels as there are queued messages and leaves the queue itself
		// intact, so the next refresh shows those messages again.
		for (int i = 0; i < notificationEntries.Count && i < entriesGO.Count; ++i)
		{
			entriesGO[i].text = string.Empty;
		}
		foreach (var sequence in notificationSequences)
		{
			sequence.Abort();
		}
	}

	private void RefreshNotifications()
	{
		// Queue.ToArray returns the oldest message first, so it sits in the first label. Messages
		// past the label count wait until earlier ones expire.
		var notifications = notificationEntries.ToArray();
		int length = notifications.Length;
		for (int i = 0; i < length; ++i)
		{
			if (i >= entriesGO.Count)
			{
				break;
			}
			entriesGO[i].text = notifications[i].GetMessage();
		}
		for (int i = length; i < entriesGO.Count; ++i)
		{
			entriesGO[i].text = string.Empty;
		}
	}

	private abstract class NotificationMessage
	{
		public abstract string GetMessage();
		private int MAX_STRING_LEN = 15;

		protected NotificationMessage() {}

		/// <summary>
		/// Names longer than 15 characters are cut to their first 15 plus "...", so a 20-character
		/// name becomes 18 characters.
		/// </summary>
		protected string NormalizeString(string s)
		{
			if (s.Length <= MAX_STRING_LEN)
			{
				return s;
			}
			return s.Substring(0, MAX_STRING_LEN) + "...";
		}
	}

	private class LocalKillEntry : NotificationMessage
	{
		public string playerWhoKilled;
		public string playerWhoWasKilled;
		public bool wasHeadshot;
		public LocalKillEntry(string playerWhoKilled, string playerWhoWasKilled, bool wasHeadshot)
		{
			this.playerWhoKilled = playerWhoKilled;
			this.playerWhoWasKilled = playerWhoWasKilled;
			this.wasHeadshot = wasHeadshot;
		}

		public override string GetMessage()
		{

			// The bracketed hex code and [-] are NGUI colour tags around the verb; a headshot
			// reads "sniped" instead of "killed".
			return NormalizeString(playerWhoKilled) + (wasHeadshot == false ? "[F67B01] killed [-]" : " [F67B01]sniped[-] ") + NormalizeString(playerWhoWasKilled);
		}
	}

	private class PlayerTookBoost : NotificationMessage
	{
		public string playerWhoTook;
		public string itemWhichWasTook;
		public PlayerTookBoost(string playerWhoTook, string itemWhichWasTook)
		{
			this.playerWhoTook = playerWhoTook;
			this.itemWhichWasTook = itemWhichWasTook;
		}

		public override string GetMessage()
		{
			return NormalizeString(playerWhoTook) + " [00FFFF]took[-] " + NormalizeString(itemWhichWasTook);
		}
	}

	private class DisconnectedPlayer : NotificationMessage
	{
		public string playerWhoDisconnected;
		public DisconnectedPlayer(string playerWhoDisconencted)
		{
			playerWhoDisconnected = playerWhoDisconencted;
		}
		public override string GetMessage()
		{
			return NormalizeString(playerWhoDisconnected) + " [FF0000]DISCONNECTED[-] ";
		}
	}
}

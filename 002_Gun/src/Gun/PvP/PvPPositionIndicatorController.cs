/*
 * Listens for the position-update event and writes up to four names and scores into parallel label
 * arrays. The entry whose name equals the given player name is coloured cyan and the others white.
 * Slots past the supplied entries have their text blanked.
 */
using UnityEngine;

namespace Gun.PvP
{
	public class PvPPositionIndicatorController : MonoBehaviour
	{
		public struct Events
		{
			public const string ACTUALIZE_POSITION = "PvPPositionIndicatorController.ActualizePosition";
		}
		private const int MAX_NUM_OF_NICKNAMES = 4;
		[SerializeField] private UILabel[] nicknames;
		[SerializeField] private UILabel[] scores;

		private void Start()
		{
			// Registered in Start and removed in OnDestroy, so it stays subscribed while the
			// object is disabled.
			Evt<PvPSniperMission.ResultEntry[], string>.Register(Events.ACTUALIZE_POSITION, ActualizePosition);
		}

		private void OnDestroy()
		{
			Evt<PvPSniperMission.ResultEntry[], string>.Unregister(Events.ACTUALIZE_POSITION, ActualizePosition);
		}

		private void ActualizePosition(PvPSniperMission.ResultEntry[] entries, string myName)
		{
			// Both label arrays need at least as many slots as there are entries.
			for (int i = 0; i < entries.Length; ++i)
			{
				nicknames[i].text = entries[i].name;
				scores[i].text = entries[i].score.ToString();
				if (entries[i].name == myName)
				{
					nicknames[i].color = Color.cyan;
					scores[i].color = Color.cyan;
				}
				else
				{
					nicknames[i].color = Color.white;
					scores[i].color = Color.white;
				}
			}
			for (int i = entries.Length; i < MAX_NUM_OF_NICKNAMES; ++i)
			{
				nicknames[i].text = string.Empty;
				scores[i].text = string.Empty;
			}
		}
	}
}

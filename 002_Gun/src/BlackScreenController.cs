/*
 * Shows and hides a black-screen object in response to global events. The show event carries one
 * or two '|'-separated floats: how long the screen stays up and, optionally, a delay before it
 * appears. The hide event turns the screen off at once.
 */
using UnityEngine;
using UnityHelpers;

public class BlackScreenController : MonoBehaviour
{
	public struct Events
	{
		public const string SHOW_BLACK_SCREEN = "ShowBlackScreen";
		public const string HIDE_BLACK_SCREEN = "HideBlackScreen";
	}
	[SerializeField] GameObject blackScreenGO;

	void Awake()
	{
		EvtBase<EvtDelegate<string>>.Register(Events.SHOW_BLACK_SCREEN, ShowBlackScreen);
		EvtBase<EvtDelegate>.Register(Events.HIDE_BLACK_SCREEN, HideBlackScreen);
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate<string>>.Unregister(Events.SHOW_BLACK_SCREEN, ShowBlackScreen);
		EvtBase<EvtDelegate>.Unregister(Events.HIDE_BLACK_SCREEN, HideBlackScreen);
	}

	void ShowBlackScreen(string args)
	{
		// Example: "2.4|5.2" gives time 2.4 and delay 5.2; empty pieces are dropped, so "2.4|"
		// counts as one value.
		string[] splitParameters = args.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
		
		// After logging, execution goes on; a count of 0 or of 3 or more matches neither branch
		// below, so nothing is shown.
		if(splitParameters == null || splitParameters.Length == 0 || splitParameters.Length > 2)
			Debug.LogError("Cannot show black screen. Use syntax: " +Events.SHOW_BLACK_SCREEN+"$2.4f|5.2f. First arg is time, second - delay");

		float time;
		if(splitParameters.Length == 1 && float.TryParse(splitParameters[0], out time))
		{
			if(blackScreenGO == null)
				return;
			blackScreenGO.SetActive(true);

			Delayed.Call(time, delegate
			{
				blackScreenGO.SetActive(false);
			}, gameObject);
		}
		if(splitParameters.Length == 2)
		{
			float delay;
			if(float.TryParse(splitParameters[0], out time) && float.TryParse(splitParameters[1], out delay))
			{
				Delayed.Call(delay, delegate
				{
					if(blackScreenGO == null)
						return;
					blackScreenGO.SetActive(true);

					Delayed.Call(time, delegate
					{
						blackScreenGO.SetActive(false);
					}, gameObject);
				}, gameObject);
			}
		}
	}

	void HideBlackScreen()
	{
		blackScreenGO.SetActive(false);
	}
}

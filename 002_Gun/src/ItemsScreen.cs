/*
 * Shows a story popup with fixed title and description keys when this screen is enabled, but only
 * while the daily check passes and the persisted hint counter is below ten.
 */
using UnityEngine;

public class ItemsScreen : MonoBehaviour
{
	private const string hintCounterKey = "ItemsScreen.HintCounter";

	private const int hintCountLimit = 10;

	private int HintCounter
	{
		get { return Galnovia.PersistentData.GetInt(ItemsScreen.hintCounterKey, 0, Galnovia.PersistentData.StartTrackMode.notEncrypted); }
		set { Galnovia.PersistentData.SetInt(ItemsScreen.hintCounterKey, value, false); }
	}
	
	private void OnEnable()
	{
		if (DailyRewardController.CheckDaily() && ItemsScreen.hintCountLimit > HintCounter)
		{
			// The counter is raised before the popup loads; e.g. a stored 9 becomes 10, this last
			// popup shows, and later enables fail the check.
			HintCounter += 1;
			PopupLoader.PopupDelegate<StoryPopup> popupDelegate = delegate(StoryPopup popup)
			{
				popup.Show(ItemsScreen.title, ItemsScreen.description, false, null, string.Empty, string.Empty, string.Empty);
			};
			PopupLoader.Instance.GetPopup<StoryPopup>(popupDelegate, null);
		}
	}

	private const string title = "cratestutorialtitle";

	private const string description = "cratestutorialdsc";
}

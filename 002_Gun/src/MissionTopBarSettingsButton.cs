using UnityEngine;

public class MissionTopBarSettingsButton : MonoBehaviour
{
	public GameObject settings;
	/// <summary>
	/// Need reference to disable the main panel on open of popup
	/// </summary>
	public GamePausedPopup gamePausedPopup;

	private void OnClick()
	{
		settings.SetActive(true);

		Evt<string>.Dispatch("GameAnalytics.NewPopup", "ingameSettings");

		// Hides the pause menu's main panel while settings are open; the back button restores it.
		gamePausedPopup.mainPanel.SetActive(false);
	}
}

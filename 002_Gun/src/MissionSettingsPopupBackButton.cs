using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles closing the settings popup
/// </summary>
public class MissionSettingsPopupBackButton : MonoBehaviour
{
	public GameObject settingsPopup;
	/// <summary>
	/// Need reference to enable the main panel on close of popup
	/// </summary>
	public GamePausedPopup gamePausedPopup;

	private void OnClick()
	{
		// The main panel is re-enabled first; the settings popup is hidden one frame later.
		NGUITools.SetActive(gamePausedPopup.mainPanel, true);

		StartCoroutine("delayedDisableSettngsPopup");
	}

	private IEnumerator delayedDisableSettngsPopup()
	{
		// Waits until the end of the frame before the popup is deactivated.
		yield return new WaitForEndOfFrame();
		NGUITools.SetActive(settingsPopup, false);
		Evt<string>.Dispatch("GameAnalytics.PopupClosed", "ingameSettings");
	}
}

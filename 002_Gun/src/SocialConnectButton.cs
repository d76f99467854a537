/*
 * Shows a platform icon button that runs the social sign-in when clicked and is hidden while the
 * player is already signed in. The platform sign-in result is reported in a localized confirmation
 * popup. When the Firebase sign-in that follows succeeds, the button starts a data
 * synchronization, passing 7 as its numeric argument, and logs the result.
 */
using UnityEngine;

using UnityHelpers;

using Galnovia.dataSynchro;

public class SocialConnectButton : MonoBehaviour
{
	[SerializeField]
	private UISprite icon;

	private const string gpgIconName    = "gpg_icon";
	private const string gamecenterIcon = "gamecenter_icon";

	private UIWidget widget;

	private void Awake()
	{
		widget = GetComponent<UIWidget>();

		// Every platform except Android gets the Game Center icon, including the editor and
		// desktop builds.
		icon.spriteName = (Application.platform != RuntimePlatform.Android) ? gamecenterIcon : gpgIconName;
	}

	private void OnEnable()
	{
		// Alpha 0 makes the button invisible while signed in. This is checked again each time the
		// object is enabled.
		widget.alpha = SocialManager.IsSignedIn ? 0 : 1;
	}

	private void OnClick()
	{
		SocialManager.SignIn(OnSignedIn, OnFirebaseSignedIn);
	}

	void OnFirebaseSignedIn(bool success)
	{
		DDebug.LogError("------------ OnFirebaseSignedIn " + success);
		if (success)
		{
			PersistentDataSynchro.instance.SynchronizeData(OnSynchronizeDataResult, 7f);
		}
	}

	void OnSynchronizeDataResult(PersistentDataSynchro.SynchroResult result)
	{
		DDebug.LogError("------------ synchro data result" + result);
	}

	/// <summary>
	/// Popup with result after signing into Google Play Services/Game Center
	/// </summary>
	/// <param name="signed">Result of signing in</param>
	private void OnSignedIn(bool signed)
	{
		DDebug.Log("---- result of sign in in is(SocialManager.SignIn)" + signed);
		if(signed)
		{
			PopupLoader.PopupDelegate<ConfirmMonit> confirmOk = (confirmMonit =>
				confirmMonit.Show(Localization.Get("signedIn"), Localization.Get("signInSuccessful")));
			PopupLoader.Instance.GetPopup<ConfirmMonit>(confirmOk);
		}
		else
		{
			// A failed sign-in also hides the button until the next OnEnable checks the sign-in
			// state again.
			widget.alpha = 0;

			PopupLoader.PopupDelegate<ConfirmMonit> confirmOk = (confirmMonit =>
				confirmMonit.Show(Localization.Get("failedToSignIn"), Localization.Get("signInFailed")));
			PopupLoader.Instance.GetPopup<ConfirmMonit>(confirmOk);
		}

	}
}

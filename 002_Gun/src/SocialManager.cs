using System;
using System.ComponentModel;
using System.Linq;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using CodeStage.AntiCheat.ObscuredTypes;

using UnityHelpers;

/// <summary>
/// Social manager for signing in to Google Play Services / Game Center
/// </summary>
public static class SocialManager
{
	/// <summary>
	/// Types of existing events
	/// </summary>
	public enum Events
	{
		/// <summary>
		/// Each Description holds the event ID that GetEventId returns, so every member needs
		/// exactly one.
		/// </summary>
		[Description("EVENT_ID_SOFT_EARNED")]    softEarned,
		[Description("EVENT_ID_SOFT_SPENT")]     softSpent,
		[Description("EVENT_ID_HARD_EARNED")]    hardEarned,
		[Description("EVENT_ID_HARD_SPENT")]     hardSpent,
	}

	private const string isUsingServiceKey       = "UsePlayGames";
	private const string operationInProgressPopupName = "OperationInProgressPopup";
	private const string okCancelPopupName = "OkCancelPopup";
	private const string infoPopupName = "InfoPanelPopup";

	private const string operationInProgressPopupChildName = "Operation In Progress";
	private const string okCancelPopupChildName = "OkCancelPanel";
	private const string infoPopupChildName = "InfoPanel";

	#region POPUP_BEHAVIOUR

	private static bool _socialSignInPending;
	private static bool _achievementsRestored;

	#endregion

	#region PUBLIC_REGION


	public static bool isUsingService
	{
		// Defaults to true when the key has never been written.
		get { return ObscuredPrefs.GetBool(isUsingServiceKey, true); }
		private set { ObscuredPrefs.SetBool(isUsingServiceKey, value); }
	}

	private static bool isFirstTryToSignIn
	{
		// True until OnSignIn has stored a result, whatever that result was.
		get { return !ObscuredPrefs.HasKey(isUsingServiceKey); }
	}

	public static bool IsSignedIn
	{
		// Signed in means the platform local user exists and is authenticated.
		get { return Social.localUser != null && Social.localUser.authenticated; }
	}


	/// <summary>
	/// Returns Event ID by its type in Google Play Services
	/// </summary>
	/// <param name="value">Type of event</param>
	/// <returns>Id of the event in Google Play</returns>
	public static string GetEventId(Events value)
	{
		// Throws if the enum member has no Description attribute, because ToArray()[0] needs one.
		var attribute = value
			.GetType()
			.GetField(value.ToString())
			.GetCustomAttributes(typeof(DescriptionAttribute), false)
			.Cast<DescriptionAttribute>()
			.ToArray()[0];

		return attribute.Description;
	}

	public static bool CanSaveTrackableData;

	/// <summary>
	/// Signs in to the platform, then to Firebase: with the platform id when signed in, anonymously otherwise.
	/// Silent mode does not ask a player who turned the service down.
	/// </summary>
	public static void SignIn(Action<bool> onSocialSignIn = null, Action<bool> onSocialFirebaseSignIn = null, bool silentMode = false)
	{
		if (onSocialSignIn == null) onSocialSignIn = delegate { };
		if (onSocialFirebaseSignIn == null) onSocialFirebaseSignIn = delegate { };

		if (silentMode && !isUsingService)
		{
			onSocialSignIn(false);
			onSocialFirebaseSignIn(false);
			return;
		}

		Social.localUser.Authenticate(signed =>
		{
			OnSignIn(signed);
			onSocialSignIn(signed);

			var firebase = Gun.FirebaseManagment.FirebaseManager.Instance;
			if (firebase == null || !firebase.IsInitialized)
			{
				onSocialFirebaseSignIn(false);
			}
			else if (signed)
			{
				firebase.SignIn(Gun.FirebaseManagment.FirebaseManager.SignInMode.custom, Social.localUser.id, onSocialFirebaseSignIn);
			}
			else
			{
				firebase.SignIn(Gun.FirebaseManagment.FirebaseManager.SignInMode.anonymous, resultHandler: onSocialFirebaseSignIn);
			}
		});
	}

	public static void ShowAchievements()
	{
		Social.ShowAchievementsUI();
	}

	public static void ShowLeaderboards()
	{
		Social.ShowLeaderboardUI();
	}

	public static void IncrementEvent(Events gameEvent, int value = 1)
	{
		GooglePlayGames.PlayGamesPlatform.Instance.Events.IncrementEvent(GetEventId(gameEvent), (uint)value);
	}

	#endregion

	/// <summary>
	/// Runs method after silent sign in
	/// </summary>
	/// <param name="result">Result of signing in</param>
	public static void ShowAchievementsOnSignIn(bool result)
	{
		if(result)
		{
			ShowAchievements();
		}
	}

	/// <summary>
	/// Runs method after silent sign in
	/// </summary>
	/// <param name="result">Result of signing in</param>
	public static void ShowLeaderboardsOnSignIn(bool result)
	{
		if(result)
		{
			ShowLeaderboards();
		}
	}

	/// <summary>
	/// Registers events needed to increment if player signs in
	/// </summary>
	/// <param name="result">Result of signin - if false - no registeres are done</param>
	private static void OnSignIn(bool result)
	{
		if(result)
		{
			// These handlers are registered on every successful sign-in and never unregistered
			// here, so repeated sign-ins register them again.
			Evt.Register("SpendSoftCurrency", (EvtDelegate<int>)(amount => IncrementEvent(Events.softSpent, amount)));
			Evt.Register("SpendHardCurrency", (EvtDelegate<int>)(amount => IncrementEvent(Events.hardSpent, amount)));
			Evt.Register("EarnSoftCurrency",  (EvtDelegate<int>)(amount => IncrementEvent(Events.softEarned, amount)));
			Evt.Register("EarnHardCurrency", (EvtDelegate<int>)(amount => IncrementEvent(Events.hardEarned, amount)));

			// Achievements are restored only while trackable data may be saved.
			if (CanSaveTrackableData)
			{
				RestorreAchievements();
			}

			DDebug.Log("---- Setting isUsingService to true");
			// Stores the result so later launches know the player has decided about the service.
			isUsingService = true;
		}
		else
		{
			DDebug.Log("---- Setting isUsing service to false");
			isUsingService = false;
		}
	}

	/// <summary>
	/// Restores achievement for the new or re-logged account
	/// </summary>
	public static void RestorreAchievements()
	{
		// Runs at most once per session, and only while the user is authenticated.
		if(!_achievementsRestored && IsSignedIn)
		{
			AchievementManager.RestoreAchievements();
			_achievementsRestored = true;
		}
	}
}

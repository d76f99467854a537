/*
 * Runs start-up checks. It compares the bundle version code stored in obscured prefs with the
 * current one: a stored nonzero mismatch counts as an app update, while a stored 0 only records
 * the code. It then sends user, session and currency data to Crashlytics, right away if
 * GameAnalytics is available, otherwise when the GameAnalytics.started event fires.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Fabric.Crashlytics;

/// <summary>
/// This is mono script for initialization that is done on app start.
/// </summary>
public class Initialization : MonoBehaviour
{
	public const string BUNDLE_VERSION_CODE_KEY = "BUNDLE_VERSION_CODE_KEY";

	private const string bundleIDThatResetsPrefs = "mobi.galnovia.gun3";
	private const int highrstBundleVersionCodeThatResetsPrefs = 170;

	public void Start()
	{
		// Example: a fresh install reads 0 and only stores the current code. A stored 168 with a
		// current 170 runs OnApplicationUpdate before 170 is stored.
		if (ObscuredPrefs.GetInt(BUNDLE_VERSION_CODE_KEY, 0) != CurrentBundleVersion.bundleVersionCode)
		{
			if (ObscuredPrefs.GetInt(BUNDLE_VERSION_CODE_KEY, 0) != 0)
			{
				OnApplicationUpdate();
			}

			ObscuredPrefs.SetInt(BUNDLE_VERSION_CODE_KEY, CurrentBundleVersion.bundleVersionCode);
		}

		InitializeCrashlytics();
	}

	private void InitializeCrashlytics()
	{
		if (GameAnalytics.IsAvailable())
		{
			SetCrashlyticsData();
		}
		else
		{
			EvtBase<EvtDelegate>.Register("GameAnalytics.started", OnGameAnalyticsStarted);
		}
	}

	public void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("GameAnalytics.started", OnGameAnalyticsStarted);
	}

	private void OnGameAnalyticsStarted()
	{
		SetCrashlyticsData();
	}

	private void SetCrashlyticsData()
	{
		Crashlytics.SetUserIdentifier(DeltaDNA.DDNA.Instance.UserID);

		Crashlytics.SetKeyValue("BuildDate", DDebug.GetBuildDate());
		Crashlytics.SetKeyValue("SessionID", DeltaDNA.DDNA.Instance.SessionID);
		Crashlytics.SetKeyValue("Eagles", UserPreferences.HardCurrency.ToString());
		Crashlytics.SetKeyValue("Coins", UserPreferences.SoftCurrency.ToString());
	}

	private void OnApplicationUpdate()
	{
		UserPreferences.firstRunAfterAppUpdate = true;

		DeletePlayerPrefsIfNeeded();
	}

	private void DeletePlayerPrefsIfNeeded()
	{
		// Wipes prefs only for one bundle id and only for version codes up to 170, and only once.
		// The guard flag is written after DeleteAll, so the wipe does not erase it.
		if ((CurrentBundleVersion.bundleId != bundleIDThatResetsPrefs) ||
			(CurrentBundleVersion.bundleVersionCode > highrstBundleVersionCodeThatResetsPrefs))
		{
			return;
		}

		if (!ObscuredPrefs.GetBool (bundleIDThatResetsPrefs, false)) 
		{
			PlayerPrefs.DeleteAll ();
            PlayerPrefs.Save();
			ObscuredPrefs.SetBool (bundleIDThatResetsPrefs, true);
		}
	}
}

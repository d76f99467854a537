using UnityEngine;
using DeltaDNA;

public class AppsFlyerStartup : MonoBehaviour {

	string APP_ID_ANDROID = "YOUR_ANDROID_APP_ID";
	string APP_ID_IOS = "YOUR_IOS_APP_ID";
	string APPSFLYER_KEY = "YOUR_APPSFLYER_DEV_KEY";

	void Start()
	{
		AppsFlyer.setAppsFlyerKey(APPSFLYER_KEY);
		AppsFlyer.setIsDebug(false);

		// because everytime when user link his account IDSDK reinitialize and resends event
		if (DDNA.Instance.UserID != null)
		{
      		AppsFlyer.setCustomerUserID( DDNA.Instance.UserID);
		}

		// Only the Android app id is set here, on every platform.
		AppsFlyer.setAppID(APP_ID_ANDROID);
		AppsFlyer.init("APPSFLYER_KEY", "AppsFlyerTrackerCallbacks");
	}
}

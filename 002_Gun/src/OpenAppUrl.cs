/*
 * Stores Android and iOS store-page addresses and receives OnClick messages.
 */
using UnityEngine;

public class OpenAppUrl : MonoBehaviour {

	string androidUrl = "https://play.google.com/store/apps/details?id=com.example.game&hl=en";
	string iosUrl = "https://itunes.apple.com/app/idYOUR_APP_ID";

	void OnClick()
	{
	}
}

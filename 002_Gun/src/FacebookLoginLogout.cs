/*
 * A button that toggles Facebook sign-in: while enabled it rechecks every half second whether to
 * show itself and which caption to use. A click logs out or starts sign-in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FacebookLoginLogout : MonoBehaviour
{
    [SerializeField]
    private UILabel buttonText;

    private void OnEnable()
    {
        StartCoroutine(CheckIfLoggedIn());
    }

    IEnumerator CheckIfLoggedIn()
    {
        gameObject.SetActive(SocialManager.IsSignedIn);

        buttonText.text = Localization.Get(FB.IsLoggedIn ? "facebookLogout" : "facebookLogin");

        yield return new WaitForSeconds(0.5f);

		// Ends the polling loop once the component is disabled; OnEnable starts a new one.
		if(!this.enabled)
			yield break;

        StartCoroutine(CheckIfLoggedIn());
    }

    void OnClick()
    {
        if (FB.IsLoggedIn)
            FB.LogOut();
        else
            FacebookManager.Instance.SignIn();
    }
}

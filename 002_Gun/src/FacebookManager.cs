/*
 * Keeps one Facebook session object for the whole game and wraps the Facebook SDK calls made on
 * it. SignIn starts the SDK if needed and logs in with read permissions. On success, OnLoggedIn
 * stores the token and user id, then requests the name and friend count. When a FirebaseManager
 * exists, it also links the token to the Firebase account. Results arrive in SDK callbacks that
 * update User and the properties or send events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Gun.FirebaseManagment;

/// <summary>
/// The player's Facebook session: sign-in (linked to the Firebase account), name, friends, shares
/// and invites. Lasts across scenes; made on first use when no scene holds one.
/// </summary>
public class FacebookManager : MonoBehaviour
{
    public const string SIGN_IN_FAILED_EVENT = "facebookManager.facebooksigninfailed";
    public const string FIREBASE_LINKING_EVENT = "FacebookManager_firebaseLinking";

    /// <summary>
    /// The same address is used for the shared link and for the app invite.
    /// </summary>
    private const string APP_LINK_URL = "https://m.facebook.com/appcenter/major_gun";
    private const string SHARE_REWARD_NAME = "facebookShare";
    private static readonly string[] READ_PERMISSIONS = { "public_profile", "user_friends" };

    public class UserInfo
    {
        public string id = string.Empty;
        public string name = string.Empty;
    }

    private static FacebookManager _instance;

    /// <summary>
    /// Lookup order: the cached instance, then any manager in the loaded scenes, then a new object
    /// kept across scene loads.
    /// </summary>
    public static FacebookManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FacebookManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("FacebookManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<FacebookManager>();
                }
            }
            return _instance;
        }
    }

    private readonly UserInfo _user = new UserInfo();

    public UserInfo User
    {
        get { return _user; }
    }

    /// <summary>
    /// The session's access token; null until signed in.
    /// </summary>
    public AccessToken Token { get; private set; }

    public bool IsSigningIn { get; private set; }

    /// <summary>
    /// True once the last friends request has ended.
    /// </summary>
    public bool FriendsUpdated { get; private set; }

    public int FriendsCount { get; private set; }

    /// <summary>
    /// A second manager removes only its own component, and the first one stays the instance.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// onSignedIn runs only when the login succeeds; a failed or cancelled login sends
    /// facebookManager.facebooksigninfailed instead.
    /// </summary>
    public void SignIn(Action onSignedIn = null)
    {
        // While a sign-in is under way, a new call is ignored and its onSignedIn never runs.
        if (IsSigningIn)
        {
            return;
        }
        IsSigningIn = true;

        if (FB.IsInitialized)
        {
            LogIn(onSignedIn);
        }
        else
        {
            // IsSigningIn stays true until the login callback answers. FB.Init holds the login
            // back until the SDK is ready.
            FB.Init(() => LogIn(onSignedIn));
        }
    }

    public void GetUsername()
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        FB.API("/me?fields=name", HttpMethod.GET, result =>
        {
            object name;
            // The name is kept only when the request has no error and the answer has a name field.
            // Otherwise User.name keeps its old value.
            if (!string.IsNullOrEmpty(result.Error) || !result.ResultDictionary.TryGetValue("name", out name))
            {
                DDebug.LogError("Facebook name request failed: " + result.Error, LogTags.facebook);
                return;
            }
            // A name that is not a string is stored as empty. The event carries this name and the
            // id set at sign-in.
            User.name = name as string ?? string.Empty;
            Evt<string, string>.Dispatch(GameAnalytics.EVT_FACEBOOK_CONNECT, User.name, User.id);
        });
    }

    /// <summary>
    /// Counts the friends who play the game too; without a session there are none.
    /// </summary>
    public void GetFriends()
    {
        // Callers can poll FriendsUpdated: it is false while the request runs and true once it
        // ends either way.
        FriendsUpdated = false;
        if (!FB.IsLoggedIn)
        {
            FriendsCount = 0;
            FriendsUpdated = true;
            return;
        }
        FB.API("/me/friends", HttpMethod.GET, result =>
        {
            object data;
            // The data field holds a list whose length is the count, so three entries give 3. A
            // failed request leaves FriendsCount at its previous value.
            if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
            {
                FriendsCount = ((List<object>)data).Count;
            }
            else
            {
                DDebug.LogError("Facebook friends request failed: " + result.Error, LogTags.facebook);
            }
            FriendsUpdated = true;
        });
    }

    /// <summary>
    /// onShared runs only for a share that was posted.
    /// </summary>
    public void Share(Action onShared)
    {
        // Without an initialised SDK, the share waits for FB.Init and then calls itself again.
        if (!FB.IsInitialized)
        {
            FB.Init(() => Share(onShared));
            return;
        }
        FB.ShareLink(new Uri(APP_LINK_URL), callback: result =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                DDebug.Log("Facebook share not posted: " + (result.Cancelled ? "cancelled" : result.Error), LogTags.facebook);
                return;
            }
            if (onShared != null)
            {
                onShared();
            }
            // The share event is sent after onShared and carries the reward name and the amount
            // from UserPreferences.
            Evt<string, int>.Dispatch(GameAnalytics.EVT_FACEBOOK_SHARE, SHARE_REWARD_NAME, UserPreferences.FacebookShareEaglesAmount);
        });
    }

    /// <summary>
    /// The invite result goes straight to the caller's delegate.
    /// </summary>
    public void InviteFriend(FacebookDelegate<IAppInviteResult> onInviteResult)
    {
        FB.Mobile.AppInvite(new Uri(APP_LINK_URL), null, onInviteResult);
    }

    private void LogIn(Action onSignedIn)
    {
        FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
        {
            IsSigningIn = false;
            // A login fails unless the SDK reports a session and the result is neither cancelled
            // nor in error. IsSigningIn is cleared first, so a retry is possible either way.
            if (!FB.IsLoggedIn || result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                DDebug.Log("Facebook sign in failed: " + (result.Cancelled ? "cancelled" : result.Error), LogTags.facebook);
                Evt.Dispatch(SIGN_IN_FAILED_EVENT);
                return;
            }

            OnLoggedIn();
            if (onSignedIn != null)
            {
                onSignedIn();
            }
        });
    }

    private void OnLoggedIn()
    {
        // The token must be set before the user id, which is read from it. The name and friends
        // requests that follow each answer on their own.
        Token = AccessToken.CurrentAccessToken;
        User.id = Token.UserId;
        GetUsername();
        GetFriends();

        if (FirebaseManager.Instance != null)
        {
            // The link result is sent as a true or false event. Without a FirebaseManager, no link
            // is tried and no event is sent.
            FirebaseManager.Instance.LinkToFirebase(Token.TokenString, User.id, success => Evt<bool>.Dispatch(FIREBASE_LINKING_EVENT, success));
        }
    }
}

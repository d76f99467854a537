/*
 * Sets up Firebase for the game: Start checks the platform dependencies, repairs them if needed,
 * and then Initialize wires up auth, a database handler and an analytics property. SignIn signs in
 * anonymously, with a Facebook token or with a custom token, and Loom moves each async result back
 * to the main thread before any state is touched. A successful sign-in, from SignIn or from the
 * auth StateChanged callback, ends in OnSignedIn, which sets IsSignedIn, dispatches SIGN_IN_EVENT,
 * saves a user record and starts a version check. Facebook linking either links the credential to
 * the current user or, if that fails, offers to map onto the existing account through a web
 * function and then quits the application. SignIn, SignOut and LinkToFirebase use auth, so they
 * need Initialize to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase;
using Firebase.Auth;
using Firebase.Analytics;
using Firebase.Unity.Editor;
using Facebook.Unity;
using Galnovia.dataSynchro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using FirebaseUser = Firebase.Auth.FirebaseUser;
using UnityHelpers;

namespace Gun.FirebaseManagment
{
    public class FirebaseManager : MonoBehaviour
    {
        /// <summary>
        /// Picks the branch taken in SignIn; anonymous is the only mode that accepts an empty
        /// token.
        /// </summary>
        public enum SignInMode
        {
            anonymous,
            facebook,
            custom
        }

        /// <summary>
        /// Each value maps to a fixed analytics event name in SendFirebaseEvent; none only writes a
        /// log line.
        /// </summary>
        public enum FirebaseEvent
        {
            none,
            tutorialCompleted,
            firstSpecOpsCompleted
        }
        
        // Default username if not specified
        private const string defaultUsername = "Anonymous";

        // Evt dispatched when user successfully signs in
        public const string SIGN_IN_EVENT = "FirebaseManager_ON_SIGN_IN";

        // Database handler
        public FirebaseDbHandler Db { get; private set; }

        // Get and set methods for properties
        public string UserId { get; private set; }
        public string Username { get; private set; }
        /// <summary>
        /// Set by OnSignedIn and cleared by SignOut, by Initialize, by AuthStateChanged when no
        /// user exists, and while a Facebook username is still missing;
        /// LinkToExistingFirebaseAccount polls it.
        /// </summary>
        public bool IsSignedIn { get; private set; }
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Meaningful only once VersionChecked is true; CheckVersion's callback sets both together.
        /// </summary>
        public bool IsLatestVersion { get; private set; }
        public bool VersionChecked { get; private set; }

        // Singleton instance
        public static FirebaseManager Instance { get; private set; }

        private FirebaseApp app;
        private FirebaseAuth auth;
        /// <summary>
        /// The last user this class has seen; AuthStateChanged compares it with auth.CurrentUser to
        /// detect sign-in and sign-out.
        /// </summary>
        private Firebase.Auth.FirebaseUser user;

        /// <summary>
        /// Serves both as the error message for a 403 mapping response and as the value
        /// OnLogToExistingAccountClicked compares against to choose its popup text.
        /// </summary>
        private const string FACEBOOK_USER_NOT_FOUND = "Facebook user not found. ";

        private void Awake()
        {
            // Whichever instance awakes last becomes Instance; OnDestroy sets it back to null.
            Instance = this;

            // Paired with the Unregister in OnDestroy so a destroyed manager no longer receives
            // the tutorial event.
            EvtBase<EvtDelegate>.Register("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
        }

        void OnTutorialFinished()
        {
            SendFirebaseEvent(FirebaseEvent.tutorialCompleted);
        }
        
        private void Start()
        {
            // Check that Firebase dependencies are available on device
            Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
            // When dependencies are missing, FixDependenciesAsync runs and the check is repeated;
            // Initialize runs only if the status becomes Available, otherwise auth and Db stay
            // null and IsInitialized stays false.
            dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
            if (dependencyStatus != Firebase.DependencyStatus.Available)
            {
                FirebaseApp.FixDependenciesAsync().ContinueWith(fDependanciestask =>
                {
                    // The continuation can run off the main thread, so Loom queues the recheck and
                    // Initialize onto it.
                    Loom.QueueOnMainThread(() =>
                    {
                        dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                        if (dependencyStatus == Firebase.DependencyStatus.Available)
                            Initialize();
                        else
                            DDebug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus, LogTags.firebase);
                    });
                });
            }
            else
            {
                Initialize();
            }
        }

        private void OnDestroy()
        {
            Instance = null;

            // auth is null when Initialize never ran, for example when dependencies could not be
            // resolved.
            if (auth != null)
                auth.StateChanged -= AuthStateChanged;

            if (Db != null)
                Db.UnregisterFirebaseDbCallbackEvents();

            EvtBase<EvtDelegate>.Unregister("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
        }

        /// <summary>
        /// Static, so callers need no instance; unknown enum values only produce a warning.
        /// </summary>
        public static void SendFirebaseEvent(FirebaseEvent eventToLog)
        {
            switch (eventToLog)
            {
                case FirebaseEvent.tutorialCompleted:
                    FirebaseAnalytics.LogEvent("tutorial_completed");
                    break;
                case FirebaseEvent.firstSpecOpsCompleted:
                    FirebaseAnalytics.LogEvent("1_specops_completed");
                    break;
                case FirebaseEvent.none:
                    DDebug.Log("Event to log not specified. " + eventToLog, LogTags.defaultTag);
                    break;
                default:
                    DDebug.LogWarning("Event to log does not exist! " + eventToLog, LogTags.defaultTag);
                    break;
            }
        }
        
        /// <summary>
        /// Sign in to Firebase with the given sign in mode
        /// </summary>
        public void SignIn(SignInMode signInMode, string token = "", Action<bool> resultHandler = null)
        {
            // A no-op handler lets every branch below call resultHandler without a null check.
            if (resultHandler == null)
                resultHandler = delegate (bool success) { };
            
            // Facebook and custom modes fail at once on a null or empty token, reporting false.
            if (string.IsNullOrEmpty(token) && signInMode != SignInMode.anonymous)
            {
                DDebug.LogError("Failed to sign in " + signInMode + " because supplied token was empty", LogTags.firebase);
                resultHandler(false);
                return;
            }

            if (signInMode == SignInMode.anonymous)
            {
                // Auth task continuations can run off the main thread; each branch queues its
                // handling through Loom before setting user or calling OnSignedIn.
                auth.SignInAnonymouslyAsync().ContinueWith(task =>
                {
                    Loom.QueueOnMainThread(() => {
                        // IsCompleted is also true for faulted and canceled tasks, so all three
                        // flags are checked before reading Result.
                        if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                        {
                            FirebaseUser newUser = task.Result;
                            user = newUser;
                            // AuthStateChanged may already have called OnSignedIn for this same
                            // sign-in; the IsSignedIn guard inside makes this second call do
                            // nothing.
                            OnSignedIn();
                            DDebug.Log(string.Format("User signed in successfully (anonymous): {0} ({1})", newUser.DisplayName, newUser.UserId), LogTags.firebase);
                            resultHandler(true);
                        }
                        else
                        {
                            DDebug.LogError("Failed to sign in anonymously", LogTags.firebase);
                            resultHandler(false);
                        }
                    });
                });
            }

            else if (signInMode == SignInMode.custom)
            {
                // Custom mode needs the platform social user to be signed in; the token passed in
                // is the social id sent to GetCustomCredential.
                if (!SocialManager.IsSignedIn)
                {
                    DDebug.LogError("Failed to sign in with custom credential, social user not authenticated and we need social id for custom credential", LogTags.firebase);
                    resultHandler(false);
                    return;
                }

                // The coroutine fetches a Firebase custom token from a web function; a null or
                // empty value means the request failed.
                StartCoroutine(GetCustomCredential(token, (customCredential) =>
                {
                    if (string.IsNullOrEmpty(customCredential))
                    {
                        resultHandler(false);
                        return;
                    }
                    DDebug.LogError("--------------- SignInWithCustomTokenAsync", LogTags.defaultTag);
                    auth.SignInWithCustomTokenAsync(customCredential).ContinueWith(task =>
                    {
                        Loom.QueueOnMainThread(() => {
                            if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                            {
                                FirebaseUser newUser = task.Result;
                                user = newUser;
                                OnSignedIn();
                                DDebug.Log(string.Format("User signed in successfully (custom): {0} ({1})", newUser.DisplayName, newUser.UserId), LogTags.firebase);
                                resultHandler(true);
                            } 
                            else
                            {
                                DDebug.LogError("Failed to sign in with custom credential", LogTags.firebase);
                                resultHandler(false);
                            }
                        });
                    });
                }));
            }

            else if (signInMode == SignInMode.facebook)
            {
                // Facebook mode turns the Facebook access token into a Firebase credential.
                Credential credential = FacebookAuthProvider.GetCredential(token);
                if (credential != null)
                {
                    auth.SignInWithCredentialAsync(credential).ContinueWith(task =>
                    {
                        Loom.QueueOnMainThread(() => {
                            if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                            {
                                FirebaseUser newUser = task.Result;
                                user = newUser;
                                OnSignedIn();
                                DDebug.Log(string.Format("User signed in successfully (Facebook): {0} ({1})", newUser.DisplayName, newUser.UserId), LogTags.firebase);
                                resultHandler(true);
                            } else
                            {
                                DDebug.LogError("Failed to sign in with Facebook credential", LogTags.firebase);
                                resultHandler(false);
                            }
                        });
                    });
                }
                else {
                    DDebug.LogError("Failed to sign in to Facebook, credential is null", LogTags.firebase);
                    resultHandler(false);
                }
            } else
            {
                // Reached only for a value outside the three declared modes, such as a cast
                // integer.
                DDebug.LogError("Trying to sign in with not handled sign in mode", LogTags.firebase);
                resultHandler(false);
            }
        }

        /// <summary>
        /// Prefixes the id with a fixed tag and requests a custom token; the callback receives the
        /// response body, or null on a network error, a missing handler or an empty body.
        /// </summary>
        IEnumerator GetCustomCredential(string userID, Action<string> onCustomCredentialReceived)
        {
            string strCredential = "gpg-";

            UnityWebRequest www = UnityWebRequest.Get("https://functions.example/getSocialPlatformTokenCrossPlatform?uid=" + strCredential + userID);
            // The coroutine resumes only after the request finishes, so the checks below see the
            // final result.
            yield return www.Send();

            if (www.isError || www.downloadHandler == null || string.IsNullOrEmpty(www.downloadHandler.text))
            {
                onCustomCredentialReceived(null);
                DDebug.LogError("Failed to receive custom Firebase credential, www.error: " + www.error, LogTags.firebase);
            }
            else
            {
                DDebug.LogError("--------------- custom credential received", LogTags.defaultTag);
                onCustomCredentialReceived(www.downloadHandler.text);
            }
            
        }

        /// <summary>
        /// Clears IsSignedIn at once; user changes only when AuthStateChanged runs, and UserId
        /// keeps its old value.
        /// </summary>
        public void SignOut()
        {
            auth.SignOut();
            IsSignedIn = false;
        }

        /// <summary>
        /// Runs once dependencies are available; afterwards auth and Db are non-null and
        /// IsInitialized is true.
        /// </summary>
        void Initialize()
        {
            // Set the default instance object
            app = FirebaseApp.DefaultInstance;
            // Editor-only settings for database access while running inside the Unity editor.
            FirebaseEditorExtensions.SetEditorDatabaseUrl(app, "https://database.example");
            FirebaseEditorExtensions.SetEditorP12FileName(app, "Major GUN reloaded.p12");
            FirebaseEditorExtensions.SetEditorServiceAccountEmail(app, "editor@service-account.example");
            FirebaseEditorExtensions.SetEditorP12Password(app, "YOUR_P12_PASSWORD");

            auth = FirebaseAuth.DefaultInstance;
            // Subscribed here and removed in OnDestroy; this handler is the second path into
            // OnSignedIn besides SignIn.
            auth.StateChanged += AuthStateChanged;
            
            // Db must exist before any sign-in, because OnSignedIn calls Db.Initialize and
            // Db.SaveUser.
            Db = new FirebaseDbHandler();

            IsSignedIn = false;
            IsInitialized = true;
            
            //Seting FireBase User properties
            if (UserPreferences.XpCount <= 0)
                FirebaseAnalytics.SetUserProperty("userXP", UserPreferences.XpCount.ToString());
        }

        /// <summary>
        /// Worked cases: user null and CurrentUser X gives signedIn true and calls OnSignedIn; user
        /// X and CurrentUser null logs a sign-out and sets user to null; both null sets IsSignedIn
        /// false.
        /// </summary>
        void AuthStateChanged(object sender, EventArgs eventArgs)
        {
            // Fires only when the current user differs from the stored one. If they are the same
            // and both are null, the state is treated as signed out.
            if (auth.CurrentUser != user)
            {

                // user differs from CurrentUser here, so signedIn comes down to CurrentUser being
                // non-null.
                bool signedIn = (user != auth.CurrentUser && auth.CurrentUser != null);
                if (!signedIn && user != null)
                    DDebug.Log("AuthStateChanged - Signed out " + user.UserId, LogTags.firebase);

                // Assigned before OnSignedIn, which reads user.UserId.
                user = auth.CurrentUser;
                if (signedIn)
                {
                    OnSignedIn();
                    DDebug.Log("AuthStateChanged - Signed in " + user.UserId, LogTags.firebase);
                }
            }
            else if (user == null)
            {
                IsSignedIn = false;
                DDebug.Log("AuthStateChanged - user is null!", LogTags.firebase);
            }
        }

        /// <summary>
        /// The body runs only while IsSignedIn is false, so calls from both SignIn and
        /// AuthStateChanged write the user record once per sign-in.
        /// </summary>
        void OnSignedIn()
        {
            if (!IsSignedIn)
            {
                IsSignedIn = true;
                UserId = user.UserId;

                // Dispatch event that user is successfully signed in
                Evt<string>.Dispatch(SIGN_IN_EVENT, UserId);

                Db.Initialize();

                // Only one of the two Social.localUser.id arguments is filled, depending on
                // whether the platform is Android; the other gets an empty string, and the name
                // starts as the default.
                FirebaseDbNodes.User dbUser = new FirebaseDbNodes.User(defaultUsername,
                    DeltaDNA.DDNA.Instance.UserID, FacebookManager.Instance.User.id,
                    Application.platform == RuntimePlatform.Android ? string.Empty : Social.localUser.id,
                    Application.platform == RuntimePlatform.Android ? Social.localUser.id : string.Empty,
                    GetTimeStamp.instance.RawTimeStamp.ToString());

                // Name order: platform social name first, then the Facebook name; if neither
                // applies, the default name stays.
                if (SocialManager.IsSignedIn)
                {
                    dbUser.name = Social.localUser.userName;
                }
                else if (FB.IsLoggedIn)
                {
                    if (!String.IsNullOrEmpty(FacebookManager.Instance.User.name))
                    {
                        dbUser.name = FacebookManager.Instance.User.name;
                    }
                    else
                    {
                        // Facebook is logged in but its name has not arrived yet, so sign-in is
                        // undone, the name is requested, and WaitForFacebookUsername calls
                        // OnSignedIn again later; SIGN_IN_EVENT and Db.Initialize then run a
                        // second time.
                        DDebug.LogError("Username is null or empty", LogTags.facebook);
                        IsSignedIn = false;
                        FacebookManager.Instance.GetUsername();
                        StartCoroutine(WaitForFacebookUsername());
                        return;
                    }
                    //firebase id to facebook id map - loged in in secound validation
                    Db.SaveFacebookUser(FacebookManager.Instance.User.id, user.UserId);
                }

                // Store username
                Username = dbUser.name;


                // The record is keyed by the Firebase uid.
                Db.SaveUser(user.UserId, dbUser);

                // The version check starts only after a complete sign-in, so VersionChecked stays
                // false until then.
                CheckVersion();
            }
        }

        /// <summary>
        /// Parses the stored code as an int: stored 42 with local 45 gives IsLatestVersion true,
        /// stored 46 gives false. A non-numeric value makes int.Parse throw inside the callback,
        /// and VersionChecked stays false.
        /// </summary>
        void CheckVersion()
        {
            Db.GetCurrentBundleVersionCode((string version) =>
            {
                int versionCode = int.Parse(version);
                IsLatestVersion = versionCode <= CurrentBundleVersion.bundleVersionCode;
                VersionChecked = true;

            });
        }

        /// <summary>
        /// Links a Facebook credential to the signed-in Firebase user. It reports true on success
        /// or when a facebook.com provider is already attached, and false when there is no user,
        /// the credential is null, or linking is canceled or faults.
        /// </summary>
        public void LinkToFirebase(string token, string facebookID, Action<bool> onLinkResult)
        {
            if (onLinkResult == null)
                onLinkResult = delegate (bool success) { };
            if (user == null)
            {
                onLinkResult(false);
                return;
            }
            // An existing Facebook provider counts as already linked, so no request is made.
            foreach (var userInfo in user.ProviderData)
            {
                if (userInfo.ProviderId == "facebook.com")
                {
                    onLinkResult(true);
                    return;
                }
            }
            Credential credential = FacebookAuthProvider.GetCredential(token);
            if (credential != null)
            {
                auth.CurrentUser.LinkWithCredentialAsync(credential).ContinueWith(task =>
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        // Canceled is checked before Faulted, so a canceled task never opens the
                        // account popup.
                        if (task.IsCanceled)
                        {
                            DDebug.LogError("LinkWithCredentialAsync was canceled.", LogTags.firebase);
                            onLinkResult(false);
                            return;
                        }

                        // A fault opens a confirm popup whose confirm button starts
                        // OnLogToExistingAccountClicked; onLinkResult(false) is reported right
                        // away, without waiting for the user's choice.
                        if (task.IsFaulted)
                        {
                            DDebug.LogError("Facebook link error: " + task.Exception, LogTags.firebase);

                            PopupLoader.PopupDelegate<ConfirmRejectMonit> delConfirmRejectMonit = (confirRejectmMonit) =>
                            {
                                confirRejectmMonit.onConfirmClick = (go) =>
                                {
                                    OnLogToExistingAccountClicked(facebookID);
                                };
                                confirRejectmMonit.Show(Localization.Get("unableToLinkAccountHeader"),
                                    Localization.Get("unableToLinkAccountDesc"), true);
                            };

                            PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(delConfirmRejectMonit);
                            onLinkResult(false);
                            return;
                        }

                        Firebase.Auth.FirebaseUser newUser = task.Result;
                        DDebug.Log(System.String.Format("Credentials successfully linked to Firebase user: {0} ({1})", newUser.DisplayName, newUser.UserId), LogTags.defaultTag);
                        //firebase id to facebook id map - loged in in secound validation
                        Db.SaveFacebookUser(facebookID, newUser.UserId);

                        onLinkResult(true);
                    });
                });
            }
            else
            {
                onLinkResult(false);
            }
        }

        /// <summary>
        /// Maps the current Firebase UserId onto the Facebook account. It shows a progress popup
        /// and runs the mapping coroutine; on success it forces a data conflict, signs out of
        /// Firebase and Facebook, and quits the application.
        /// </summary>
        private void OnLogToExistingAccountClicked(string facebookID)
        {
            // Without a UserId there is no account to map to, so only an error popup is shown.
            if (string.IsNullOrEmpty(UserId))
            {
                PopupLoader.PopupDelegate<ConfirmMonit> delConfirmMonit = (confirmMonit) =>
                {
                    confirmMonit.Show("Error", "No Firebase User ID to perform accounts mapping", false);
                };

                PopupLoader.Instance.GetPopup(delConfirmMonit);
                return;
            }

            PopupLoader.PopupDelegate<SimpleMonit> delSimpleMonit = (SimpleMonit simpleMonit) =>
            {
                simpleMonit.Show();
                simpleMonit.SetTitle("Logging");
            };
            PopupLoader.Instance.GetPopup(delSimpleMonit);

            StartCoroutine(LinkToExistingFirebaseAccount(UserId, facebookID, (bool success, string message) =>
            {
                if (!success)
                {
                    PopupLoader.PopupDelegate<ConfirmMonit> delConfirmMonit = (confirmMonit) =>
                    {

                        // Relies on LinkToExistingFirebaseAccount passing exactly
                        // FACEBOOK_USER_NOT_FOUND for a 403 response.
                        if (message == FACEBOOK_USER_NOT_FOUND)
                        {
                            confirmMonit.Show("Error", "Facebook user not found in database. Please contact support to enable PvP.", false);
                        }
                        else
                        {
                            confirmMonit.Show("Error", "Couldn't link accounts", false);
                        }
                    };

                    PopupLoader.Instance.GetPopup(delConfirmMonit);

                    Evt.Dispatch("GameAnalytics.FacebookLinkError");
                    return;
                }

                //stimulate merging option
                MonoSingleton<PersistentDataSynchro>.instance.ForceConflict();

                if (auth != null)
                {
                    // Read before SignOut; when no user is signed in, the app quits directly
                    // instead of waiting for the StateChanged handler added below.
                    bool alreadySignedOut = auth.CurrentUser == null;
                    // This anonymous handler is never removed and quits on the next auth state
                    // change.
                    auth.StateChanged += (object sender, EventArgs eventArgs) =>
                    {
                        Application.Quit();
                    };

                    SignOut();
                    FB.LogOut();
                    if (alreadySignedOut)
                        Application.Quit();
                }
                else
                {
                    Application.Quit();
                }
            }));
        }

        /// <summary>
        /// Signs out, signs in with the Facebook token, waits for IsSignedIn, fetches that user's
        /// ID token, calls the mapping function with the original id, the Facebook id and the
        /// token, then signs out again. The callback gets success plus the response body or an
        /// error message.
        /// </summary>
        IEnumerator LinkToExistingFirebaseAccount(string firebaseID, string facebookID, Action<bool, string> onLinkResult)
        {
            SignOut();
            SignIn(SignInMode.facebook, FacebookManager.Instance.Token.TokenString);

            // Waits with no timeout; if Facebook sign-in fails, IsSignedIn never becomes true and
            // the coroutine stays here.
            yield return new WaitUntil(() => IsSignedIn);
            //get token from new user
            string facebookFirebaseToken = string.Empty;
            user.TokenAsync(false).ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    // TokenAsync(false) asks for the ID token without forcing a refresh.
                    facebookFirebaseToken = (task.IsFaulted || task.IsCanceled) ? null : task.Result;
                });
            });

            yield return new WaitUntil(() => facebookFirebaseToken != string.Empty);

            if (facebookFirebaseToken == null)
            {
                SignOut();
                DDebug.LogError("Failed to get Firebase token for Facebook user", LogTags.firebase);
                onLinkResult(false, "unknown");
                yield break;
            }

            UnityWebRequest www = UnityWebRequest.Get("https://functions.example/mapPlatforms" +
                "?socialUserID=" + firebaseID +
                "&facebookUserID=" + facebookID +
                "&facebookFirebaseToken=" + facebookFirebaseToken);
            yield return www.Send();

            // Signs out before the response is checked, so both outcomes leave Firebase signed
            // out.
            SignOut();

            if (www.isError || www.downloadHandler == null || string.IsNullOrEmpty(www.downloadHandler.text))
            {
                string mappingErrorMessage = "unknown";
                // Error message order: a 403 maps to FACEBOOK_USER_NOT_FOUND, then the network
                // error text, then any body text, otherwise "unknown".
                if (www.responseCode == 403)
                {
                    mappingErrorMessage = FACEBOOK_USER_NOT_FOUND;
                } else if (www.isError && !string.IsNullOrEmpty(www.error))
                {
                    mappingErrorMessage = www.error;
                } 
                else if (www.downloadHandler != null && !string.IsNullOrEmpty(www.downloadHandler.text))
                {
                    mappingErrorMessage = www.downloadHandler.text;
                }
                
                onLinkResult(false, mappingErrorMessage);
                DDebug.LogError("Failed to link to existing Firebase account, www.error: " + www.error, LogTags.firebase);
            }
            else
            {
                onLinkResult(true, www.downloadHandler.text);
            }

        }

        /// <summary>
        /// Polls every frame until FacebookManager has a non-empty name, then retries OnSignedIn,
        /// which can then finish with IsSignedIn false from the earlier attempt.
        /// </summary>
        IEnumerator WaitForFacebookUsername()
        {
            yield return new WaitUntil(() => !string.IsNullOrEmpty(FacebookManager.Instance.User.name));
            OnSignedIn();
        }
    }
}

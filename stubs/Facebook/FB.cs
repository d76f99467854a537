// Stand-in for the Facebook SDK's Facebook.Unity.FB: initialises, but no one is ever logged in; login,
// share and invite dialogs answer cancelled and Graph API calls answer an error. Nothing reaches a server.
// As the SDK does, every callback comes on a later frame (through Loom), never inside the call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Loom.QueueOnMainThread(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, "login", null);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, "graph " + query, "Not logged in");
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Answer(callback, "share", null);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Answer(callback, "app invite", null);
            }
        }

        // A null error means the dialog was cancelled.
        private static void Answer<T>(FacebookDelegate<T> callback, string what, string error) where T : IResult
        {
            Debug.Log("[Facebook] " + what + ": " + (error ?? "cancelled"));
            if (callback != null)
            {
                Loom.QueueOnMainThread(() => callback((T)(IResult)new FacebookResult(error)));
            }
        }
    }
}

// Stand-in for Firebase Auth: there is no auth server, so every sign-in, link and token request fails; the user is
// signed in only by a test's own call to SignInForTest.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        static FirebaseAuth defaultInstance;

        public static FirebaseAuth DefaultInstance { get { return defaultInstance ?? (defaultInstance = new FirebaseAuth()); } }

        public FirebaseUser CurrentUser { get; private set; }

        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInAnonymouslyAsync() { return Tasks.Failed<FirebaseUser>(NoServer); }
        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token) { return Tasks.Failed<FirebaseUser>(NoServer); }
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential) { return Tasks.Failed<FirebaseUser>(NoServer); }

        public void SignOut() { SetUser(null); }

        /// Stand-in hook for tests: signs the given user in, as a successful sign-in would, and raises StateChanged.
        public FirebaseUser SignInForTest(string userId, string displayName = "")
        {
            var user = new FirebaseUser(userId, displayName);
            SetUser(user);
            return user;
        }

        void SetUser(FirebaseUser user)
        {
            if (user == CurrentUser) return;
            CurrentUser = user;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        internal const string NoServer = "A network error (such as timeout, interrupted connection or unreachable host) has occurred.";
    }

    public interface IUserInfo
    {
        string UserId { get; }
        string DisplayName { get; }
        string ProviderId { get; }
    }

    public sealed class FirebaseUser : IUserInfo
    {
        internal FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }

        public string UserId { get; private set; }
        public string DisplayName { get; private set; }
        public string ProviderId { get { return "firebase"; } }

        /// The providers linked to this account: none (links need the server).
        public IEnumerable<IUserInfo> ProviderData { get { return new IUserInfo[0]; } }

        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential) { return Tasks.Failed<FirebaseUser>(FirebaseAuth.NoServer); }

        public Task<string> TokenAsync(bool forceRefresh) { return Tasks.Failed<string>(FirebaseAuth.NoServer); }
    }

    public class Credential
    {
        internal Credential(string provider, string token)
        {
            Provider = provider;
            Token = token;
        }

        public string Provider { get; private set; }
        internal string Token { get; private set; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) { return new Credential("facebook.com", accessToken); }
    }
}

// Stand-in for Firebase's FirebaseApp: the default app, whose dependencies are all present (they are these stand-ins).
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        internal string DatabaseUrl, P12FileName, ServiceAccountEmail, P12Password;

        public static FirebaseApp DefaultInstance { get { return defaultInstance ?? (defaultInstance = new FirebaseApp()); } }

        public static DependencyStatus CheckDependencies() { return DependencyStatus.Available; }

        public static Task<DependencyStatus> FixDependenciesAsync() { return Tasks.Done(DependencyStatus.Available); }
    }

    public class FirebaseException : Exception
    {
        public int ErrorCode { get; private set; }

        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }

    /// The stand-ins' tasks: completed at once. Continuations of ContinueWith run on the thread pool, as in the real SDK,
    /// so the Loom runner is made here (on the calling, main thread) for the game's QueueOnMainThread hand-backs.
    static class Tasks
    {
        internal static Task<T> Done<T>(T result)
        {
            Loom.EnsureRunner();
            return Task.FromResult(result);
        }

        internal static Task Done()
        {
            Loom.EnsureRunner();
            return Task.FromResult(true);
        }

        internal static Task<T> Failed<T>(string message)
        {
            Loom.EnsureRunner();
            return Task.FromException<T>(new FirebaseException(1, message));
        }
    }
}

// Stand-in for Firebase's editor settings (Firebase.Unity.Editor): kept on the app; the database URL names references.
namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) { app.DatabaseUrl = databaseUrl; }
        public static void SetEditorP12FileName(this FirebaseApp app, string p12FileName) { app.P12FileName = p12FileName; }
        public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email) { app.ServiceAccountEmail = email; }
        public static void SetEditorP12Password(this FirebaseApp app, string password) { app.P12Password = password; }
    }
}

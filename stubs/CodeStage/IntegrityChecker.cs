// Stand-in for CodeStage AntiCheat's IntegrityChecker: there is no signed app package here, so no check is available
// and the licence never counts as valid.
namespace CodeStage.AntiCheat.Signing
{
    public static class IntegrityChecker
    {
        public static bool IntegrityCheckAvailable() { return false; }
        public static bool Valid() { return false; }
    }
}

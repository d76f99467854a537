using Galnovia;

/// <summary>
/// Brings data saved by an earlier version of the game to the current format, once per version.
/// Runs after any pull of the profile from the server, so a pulled old profile is brought up too:
/// the version mark travels with the rest of PersistentData.
/// </summary>
public class PrefsUpdater
{
    private const string UPDATED_FOR_VERSION_KEY = "PrefsUpdater.UPDATED_FOR_VERSION";

    private static PrefsUpdater _instance;

    public static PrefsUpdater Instance
    {
        get { return _instance ?? (_instance = new PrefsUpdater()); }
    }

    public void RunUpdate()
    {
        if (PersistentData.GetInt(UPDATED_FOR_VERSION_KEY, 0) == CurrentBundleVersion.bundleVersionCode)
        {
            return;
        }

        // Promotions saved under the old per-product keys are rebuilt from the store's products;
        // without the store the update waits for the next start.
        if (PMPurchaseController.Instance == null)
        {
            DDebug.LogWarning("Prefs update postponed: no purchase controller yet", LogTags.defaultTag);
            return;
        }
        PeriodicalPromotions.ConvertDeprecatedPromotions();

        PersistentData.SetInt(UPDATED_FOR_VERSION_KEY, CurrentBundleVersion.bundleVersionCode);
        PersistentData.Save();
        DDebug.Log("Prefs updated for version " + CurrentBundleVersion.bundleVersionCode, LogTags.defaultTag);
    }
}

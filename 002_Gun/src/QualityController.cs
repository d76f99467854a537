/// <summary>
/// The graphics quality the player (or the first start, from the device's memory) picked, kept in
/// the player's prefs. Effects ask for it before spending on extras such as blood decals.
/// </summary>
public static class QualityController
{
    /// <summary>
    /// 0 is never stored, so a stored 0 means the quality was never set.
    /// </summary>
    public enum QualityLevel
    {
        LOW = 1,
        NORMAL = 2,
        HIGH = 3
    }

    private static QualityLevel _current = QualityLevel.HIGH;

    public static QualityLevel GetQuality()
    {
        return _current;
    }

    public static bool QualityWasNeverSet()
    {
        return UserPreferences.QualitySetting == 0;
    }

    public static void SetQuality(QualityLevel level, bool save)
    {
        _current = level;
        if (save)
        {
            UserPreferences.QualitySetting = (int) level;
        }
    }

    /// <summary>
    /// Applies the stored quality; high when none was stored.
    /// </summary>
    public static void RestoreSavedQuality(bool save)
    {
        int saved = UserPreferences.QualitySetting;
        SetQuality(saved == 0 ? QualityLevel.HIGH : (QualityLevel) saved, save);
    }
}

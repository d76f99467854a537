using UnityEngine;

/// <summary>
/// Feature toggles by name, kept in PlayerPrefs ("AppToggles." + name) so a switch lasts between
/// sessions. Reached through DeltaDNA's Singleton&lt;AppToggles&gt;.
/// </summary>
public class AppToggles : MonoBehaviour
{
    private const string KEY_PREFIX = "AppToggles.";

    /// <summary>
    /// defaultValue when the toggle was never set.
    /// </summary>
    public bool GetBool(string toggle, bool defaultValue)
    {
        return PlayerPrefs.GetInt(KEY_PREFIX + toggle, defaultValue ? 1 : 0) != 0;
    }
}

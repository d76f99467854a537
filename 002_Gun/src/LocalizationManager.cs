/*
 * Sets up localization when the singleton wakes. It merges the built-in JSON strings into NGUI
 * Localization, then picks the device language if it is one of seven supported ones, and English
 * otherwise. Context-menu methods switch the language by hand, including Arabic, which is never
 * picked automatically. GetSystemFont returns the font of the UILabel on this object. Because that
 * label is fetched in Start, GetSystemFont depends on Start having run.
 */
using UnityEngine;

public class LocalizationManager : UnityHelpers.MonoSingleton<LocalizationManager>
{
    private UILabel label;

    //This is called when LocalizationManager.Instance is called from any script
    private void Awake()
    {
        // Loads the JSON strings before the language is set, so keys for every language are in the
        // dictionary first.
        LocalizationExtension.LoadJSONLocalization();

        string language = Application.systemLanguage.ToString();

        // Example: Japanese is not listed, so it becomes "English", while German keeps its
        // ToString name "German".
        if (Application.systemLanguage != SystemLanguage.
                Polish && Application.systemLanguage != SystemLanguage.
                Thai && Application.systemLanguage != SystemLanguage.
                Spanish && Application.systemLanguage != SystemLanguage.
                Portuguese && Application.systemLanguage != SystemLanguage.
                Russian && Application.systemLanguage != SystemLanguage.
                French && Application.systemLanguage != SystemLanguage.
                German)
        {
            //Default language is English if there is no localization for that Application.systemLanguage
            language = "English";
        }

        // Overrides any default language chosen while the JSON was loading.
        Localization.language = language;
    }

    private void Start()
    {
        label = this.GetComponent<UILabel>();
    }

    public Font GetSystemFont()
    {
        return label.trueTypeFont;
    }

    /// <summary>
    /// These can be run from the component's context menu in the editor to switch language on the
    /// fly.
    /// </summary>
    [ContextMenu("English")]
    public void SetEnglish()
    {
        Localization.language = "English";
    }

    [ContextMenu("Polish")]
    public void SetPolish()
    {
        Localization.language = "Polish";
    }

    [ContextMenu("Thai")]
    public void SetThai()
    {
        Localization.language = "Thai";
    }

    [ContextMenu("German")]
    public void SetGerman()
    {
        Localization.language = "German";
    }

    [ContextMenu("Spanish")]
    public void SetSpanish()
    {
        Localization.language = "Spanish";
    }

    [ContextMenu("Portuguese")]
    public void SetPortuguese()
    {
        Localization.language = "Portuguese";
    }

    [ContextMenu("Russian")]
    public void SetRussian()
    {
        Localization.language = "Russian";
    }

    [ContextMenu("French")]
    public void SetFrench()
    {
        Localization.language = "French";
    }

    [ContextMenu("Arabic")]
    public void SetArabic()
    {
        Localization.language = "Arabic";
    }


    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}

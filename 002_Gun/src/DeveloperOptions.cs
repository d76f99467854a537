/*
 * Watches three credit buttons for a fixed seven-press sequence and, when it completes, flips a
 * developer-options flag stored in PlayerPrefs. It also exposes a persisted FPS-counter toggle.
 * Start clears the flag and wires each button to the shared combo tracker.
 */
using UnityEngine;

public class DeveloperOptions : MonoBehaviour
{
    private const string developerOptionsKey = "DeveloperOptionsUnlocked";

    private const string showFpsCounterKey = "showFpsCounterKey";

    public enum CreditButtons
    {
        GALNOVIA,
        DIVE,
        FACTORY
    };

    public UIButtonDelegate galnoviaButton;
    public UIButtonDelegate diveButton;
    public UIButtonDelegate factoryButton;

    /// <summary>
    /// Required press order; comboIndex points at the next expected entry.
    /// </summary>
    private readonly CreditButtons[] buttonCombo = new CreditButtons[]
    {
        CreditButtons.GALNOVIA,
        CreditButtons.GALNOVIA,
        CreditButtons.DIVE,
        CreditButtons.DIVE,
        CreditButtons.FACTORY,
        CreditButtons.FACTORY,
        CreditButtons.GALNOVIA,
    };

    private int comboIndex;

    /// <summary>
    /// The getter returns false without reading the stored key, while the setter writes 1 or 0 and
    /// saves.
    /// </summary>
    public static bool DevelopersOptionsUnlocked
    {
        get
        {
            return false;
        }

        set
        {
            PlayerPrefs.SetInt(developerOptionsKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static bool ShowFpsCounter
    {
        get
        {
            // A missing key reads as 0, so the FPS counter is off by default.
            return PlayerPrefs.GetInt(showFpsCounterKey) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(showFpsCounterKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private void Start()
    {
        DevelopersOptionsUnlocked = false;
        galnoviaButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.GALNOVIA);
        diveButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.DIVE);
        factoryButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.FACTORY);
    }

    private void OnComboButtonClicked(CreditButtons button)
    {
        // A correct press advances the index, and a wrong press resets it. The wrong press is not
        // counted as a new start, so G, G, D, G goes back to index 0 and that last G does not
        // count.
        if ( buttonCombo[comboIndex] == button )
        {
            comboIndex++;
            if ( comboIndex >= buttonCombo.Length )
            {
                // Returning to 0 lets the sequence be entered again.
                comboIndex = 0;
                DevelopersOptionsUnlocked = !DevelopersOptionsUnlocked;
                DDebug.Log("Developer options set to: " + DevelopersOptionsUnlocked);
            }
        }
        else
        {
            comboIndex = 0;
        }
    }
}

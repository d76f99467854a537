/*
 * Makes two buttons act as one boolean switch. Clicking the first button sets Value to true and
 * clicking the second sets it to false; the setter swaps the textures and label colors and fires
 * the matching callback.
 */
using UnityEngine;

public class CustomToggle : MonoBehaviour
{
    public delegate void ToggleAction();
    public ToggleAction OnFirstButtonActive;
    public ToggleAction OnSecondButtonActive;

    [SerializeField]
    private Texture onTexture;
    [SerializeField]
    private Texture offTexture;

    [SerializeField]
    private UITexture firstButtonUITexture;
    [SerializeField]
    private UITexture secondButtonUITexture;

    [SerializeField]
    private UIButtonDelegate firstButton;
    [SerializeField]
    private UIButtonDelegate secondButton;

    [SerializeField]
    private UILabel firstButtonLabel;
    [SerializeField]
    private UILabel secondButtonLabel;

    /// <summary>
    /// Only the flag starts true. The textures and colors stay as set in the editor until Value is
    /// first assigned.
    /// </summary>
    private bool firstButtonIsOn = true;

    [SerializeField]
    private Color onButtonColor = Color.white;
    [SerializeField]
    private Color offButtonColor = Color.gray;

    public bool Value
    {
        get { return firstButtonIsOn; }
        set
        {
            if (value == false)
            {
                firstButtonUITexture.mainTexture = offTexture;
                secondButtonUITexture.mainTexture = onTexture;

                firstButtonLabel.color = offButtonColor;
                secondButtonLabel.color = onButtonColor;

                firstButtonIsOn = value;

                // The callback is invoked without a null check, so both callbacks must be assigned
                // before any click or set. Setting the same value again fires the callback again.
                OnSecondButtonActive();
            }
            else
            {
                firstButtonUITexture.mainTexture = onTexture;
                secondButtonUITexture.mainTexture = offTexture;

                firstButtonLabel.color = onButtonColor;
                secondButtonLabel.color = offButtonColor;

                firstButtonIsOn = value;

                OnFirstButtonActive();
            }
        }
    }

    /// <summary>
    /// These handlers replace any earlier onClickHandler on the two buttons.
    /// </summary>
    void Awake()
    {
        firstButton.onClickHandler = () =>
        {
            Value = true;
        };

        secondButton.onClickHandler = () =>
        {
            Value = false;
        };
    }
}

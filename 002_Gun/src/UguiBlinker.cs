/*
 * Flashes the attached Image twice toward a brighter color and back, then removes this component.
 * Awake needs an Image and a Button on the same object. A click or disabling the component
 * restores the original color early.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UguiBlinker : MonoBehaviour
{
    public Color color   = Color.white;
    public float blinkingSpeed = 15f;
    private Color      previousColor;
    private Image      imageToBlink;
    private Button     button;

    void Awake()
    {
        imageToBlink = GetComponent<Image>();
        button       = GetComponent<Button>();

        button.onClick.AddListener(OnDisable);

        previousColor = imageToBlink.color;

        // Overrides any inspector color. For example, (0.5,0.5,0.5,0.8) × 1.2 gives
        // (0.6,0.6,0.6,0.96); the multiply scales alpha too, so alpha is forced back to 1.
        color = previousColor * 1.2f;
        color.a = 1f;

        StartCoroutine(Blink ());
    }

    void OnDisable()
    {
        imageToBlink.color = previousColor;

        button.onClick.RemoveListener(OnDisable);
        Destroy(this);
    }

    IEnumerator Blink()
    {
        for (int i = 0; i < 2; i++)
        {
            while (imageToBlink.color != color)
            {
                // Each frame closes a fraction of the remaining gap equal to deltaTime ×
                // blinkingSpeed, for example 1/60 × 15 = 0.25, so the color approaches the target
                // exponentially.
                imageToBlink.color = Color.Lerp(imageToBlink.color, color, Time.deltaTime * blinkingSpeed);
                yield return null;
            }
            while (imageToBlink.color != previousColor)
            {
                imageToBlink.color = Color.Lerp(imageToBlink.color, previousColor, Time.deltaTime * blinkingSpeed);
                yield return null;
            }
        }

        imageToBlink.color = previousColor;
        Destroy(this);
    }
}

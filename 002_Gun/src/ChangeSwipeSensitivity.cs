/*
 * Each click raises the stored swipe sensitivity by changeValue, clamped to 0.1 to 0.35, saves it
 * to UserPreferences and shows its position in that range as a percentage.
 */
using UnityEngine;

public class ChangeSwipeSensitivity : MonoBehaviour
{
    private static float maxClamp = 0.35f;

    private static float minClamp = 0.1f;

    private static float currentValue = 0.4f;

    public UIText textToChange;

    public float changeValue = 0.1f;

    private void Start()
    {
        currentValue = UserPreferences.SwipeSensitivity;
        // For example, 0.225 sits halfway and reads 50%; 0.35 reads 100%.
        textToChange.text = Mathf.RoundToInt((currentValue - minClamp) / (maxClamp - minClamp) * 100f) + "%";
    }

    private void OnClick()
    {
        currentValue = Mathf.Clamp(currentValue + changeValue, minClamp, maxClamp);
        UserPreferences.SwipeSensitivity = currentValue;
        textToChange.text = Mathf.RoundToInt((currentValue - minClamp) / (maxClamp - minClamp) * 100f) + "%";
    }
}

/*
 * At Start, sets every label in labels to the smallest fontSize among them; sizes 24, 18 and 30
 * all become 18. A null or empty array is left alone.
 */
using UnityEngine;

public class ToLowestFontSize : MonoBehaviour
{
    public UIText[] labels;

    // Use this for initialization
    void Start()
    {
        if (labels == null || labels.Length == 0)
            return;
        int minFontSize = int.MaxValue;
        foreach (UIText l in labels)
        {
            if (l.fontSize < minFontSize)
                minFontSize = l.fontSize;
        }
        foreach (UIText l in labels)
        {
            l.fontSize = minFontSize;
        }
    }
}

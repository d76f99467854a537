/*
 * Strikes through a label by widening a line sprite to the label's printed width plus margin,
 * either at once or animated over duration. Only the instant path sets crossedOutByDefault, so
 * only that state is restored when the object is enabled again.
 */
using System.Collections;
using UnityEngine;

public class CrossOutLabel : MonoBehaviour
{
    public UISprite line;
    public UILabel label;
    public int margin = 0;
    public float duration = 0;
    public bool crossedOutByDefault = false;

    void OnEnable()
    {
        if (crossedOutByDefault)
            CrossOutInstantly();
        else
        {
            line.width = 0;
            line.gameObject.SetActive(false);
        }
    }

    public void CrossOut()
    {
        Reset();
        line.gameObject.SetActive(true);
        StartCoroutine(CrossOutCoroutine());
    }

    public void CrossOutInstantly()
    {
        line.gameObject.SetActive(true);
        crossedOutByDefault = true;
        line.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        line.width = (int)label.printedSize.x + margin;
    }

    public void Reset()
    {
        line.gameObject.SetActive(false);
        crossedOutByDefault = false;
        line.width = 0;
    }

    IEnumerator CrossOutCoroutine()
    {

        var max = (int)label.printedSize.x + margin;
        float currentTime = 0f;

        do
        {
            // Progress runs from 0 to 1, so with a duration of 0.5 the line reaches full width
            // after about half a second.
            currentTime += Time.deltaTime / duration;
            line.width = (int)Mathf.Lerp(0, max, currentTime);

            yield return null;
        }
        while (currentTime < 1f);

        // Sets the exact width, since the int cast of the lerped value can fall short of max.
        line.width = max;
    }
}

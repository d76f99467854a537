/*
 * Animates a UISprite's fill amount when a named event fires with from, to and duration values. A
 * new event cancels any fill in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FillSpriteOverTime : MonoBehaviour
{
    public string eventName;

    private UISprite sprite;

    private void Start()
    {
        sprite = GetComponent<UISprite>();

        EvtBase<EvtDelegate<float, float, float>>.Register(eventName, StartFilling);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate<float, float, float>>.Unregister(eventName, StartFilling);
    }

    void StartFilling(float from, float to, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(Fill(from, to, duration));
    }

    IEnumerator Fill(float from, float to, float duration)
    {
        float elapsed = 0;
        sprite.fillAmount = from;
        // For example, from 0 to 1 over 2 s gives 0.5 after 1 s. The assignment after the loop
        // snaps to the exact target, since elapsed rarely lands on duration.
        do
        {
            sprite.fillAmount = Mathf.Lerp(from, to, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        while (elapsed < duration);

        sprite.fillAmount = to;
    }
}

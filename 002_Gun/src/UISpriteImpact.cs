/*
 * Plays an impact entrance on enable or when Impact is called. The first child sprite or texture
 * fades in while the object shrinks from three times its scale back to it. Then a Shake starts,
 * the listed objects are enabled with their panels fading in, and clips play at the start. Running
 * actions are kept in currentActions so a new impact can abort them first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class UISpriteImpact : MonoBehaviour
{
    Vector3 originalLocalScale = Vector3.one;

    UIWidget sprite = null;
    Shake shake = null;
    public bool onEnable = true;
    public AudioClip[] playAtImpactStart;
    public GameObject[] enableAtImpactEnd = null;
    public float onEnableDelay = 0;
    bool started = false;
    bool delayedImpactPending = false;

    List<UnityHelpers.Action> currentActions = new List<UnityHelpers.Action>();

    void Start()
    {
        // This guard lets OnEnable run the lookup before Unity's own Start call without searching
        // twice.
        if (!started)
        {
            started = true;

            sprite = gameObject.FindGameObjectWithComponentInChilds<UISprite>();
            if (sprite == null)
                sprite = gameObject.FindGameObjectWithComponentInChilds<UITexture>();

            shake = GetComponent<Shake>();
        }
    }

    void OnEnable()
    {
        Start();
        // The scale is captured on every enable, except while a delayed impact is pending, since
        // that leaves the scale at zero.
        if (!delayedImpactPending)
            originalLocalScale = transform.localScale;

        if (onEnable == true)
        {
            if (onEnableDelay > 0)
            {
                if (sprite != null)
                    sprite.alpha = 0;

                gameObject.transform.localScale = Vector3.zero;
                delayedImpactPending = true;

                // Impact clears the pending flag when it runs after the delay.
                UnityHelpers.Delayed.Call(onEnableDelay, Impact);
            }
            else
            {
                Impact();
            }
        }
    }

    public void Impact()
    {
        delayedImpactPending = false;
        if (currentActions.Count > 0)
        {
            // Aborting stops the tweens of an earlier impact so they don't fight the new ones.
            // Their onAbort handlers set alpha to 1 and the scale back to rest.
            foreach (var action in currentActions)
            {
                if (action != null)
                    action.Abort();
            }

            currentActions.Clear();
        }

        UnityHelpers.FadeUISpriteTo fadeIn = null;

        if (sprite != null)
        {
            sprite.alpha = 0;

            fadeIn = new UnityHelpers.FadeUISpriteTo(1, 0.2f)
            {
                onAbort = () =>
                {
                    sprite.alpha = 1;
                }
            };
        }

        // With a resting scale of 1, the object starts at 3 and eases exponentially down to 1 in
        // 0.2 s.
        transform.localScale = originalLocalScale * 3;

        var scaleTo = new UnityHelpers.ScaleTo(originalLocalScale, 0.2f);
        var exponentNormal = new UnityHelpers.EaseExponentialIn(scaleTo)
        {
            onAbort = () =>
            {
                transform.localScale = originalLocalScale;
            }
        };

        var call = new UnityHelpers.Call(() =>
        {
            if (shake != null)
                shake.StartShake(5, 0.2f);

            // The sequence has finished at this point, so nothing is left for the next impact to
            // abort.
            currentActions.Clear();

            if (enableAtImpactEnd != null)
            {
                foreach (var go in enableAtImpactEnd)
                {
                    if (go != null)
                    {
                        go.SetActive(true);

                        var panel = go.GetComponent<UIPanel>();

                        if (panel != null)
                        {
                            // Each enabled panel starts transparent and fades to full alpha over
                            // 0.3 s.
                            panel.alpha = 0;

                            UnityHelpers.FadeUIPanelTo fadeUiPanelTo = new UnityHelpers.FadeUIPanelTo(1, 0.3f);

                            fadeUiPanelTo.Start(go);
                        }
                    }

                }
            }
        });

        var sequence = new UnityHelpers.Sequence(exponentNormal, call);

        if (fadeIn != null)
        {
            currentActions.Add(fadeIn);
        }

        currentActions.Add(sequence);

        if (fadeIn != null)
        {
            fadeIn.Start(sprite.gameObject);
        }

        sequence.Start(gameObject);

        // Sounds play as soon as the tweens start, not at their end.
        if (playAtImpactStart != null)
        {
            foreach (var item in playAtImpactStart)
            {
                NGUITools.PlaySound(item);
            }
        }
    }
}

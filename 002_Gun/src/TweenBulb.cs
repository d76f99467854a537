/*
 * Pops an object in each time it is enabled. It grows from zero scale to 1.5 times its Awake scale
 * in 0.1 s, returns in another 0.1 s, then calls onComplete.
 */
using UnityEngine;
using UnityHelpers;

public class TweenBulb : MonoBehaviour
{
    public delegate void OnComplete();
    public OnComplete onComplete;

    Vector3 originalLocalScale;

    void Awake()
    {
        originalLocalScale = transform.localScale;
    }

    void OnEnable()
    {
        var filledUpScale = Vector3.zero;
        var overSized = originalLocalScale * 1.5f;

        transform.localScale = filledUpScale;

        var scaleOverSize = new ScaleTo(overSized, 0.1f);
        var scaleBack = new ScaleTo(originalLocalScale, 0.1f);
        var sequence = new Sequence(scaleOverSize, scaleBack);

        // onComplete is read at enable time, so it must be set before the object is enabled.
        if (onComplete != null)
        {
            sequence.AddAction(new Call(() =>
            {
                onComplete();
            }));
        }

        sequence.Start(gameObject);
    }
}

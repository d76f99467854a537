/*
 * Plays a purchase-complete flash each time the object is enabled. A child named "sprite" is
 * widened in three timed steps and the object is then deactivated, while a second sequence on that
 * child fades it out near the end.
 */
using UnityEngine;

public class BuyComplete : MonoBehaviour
{
	public BuyComplete()
	{
	}

    private new void OnEnable()
    {

        float time1 = 0.2f;
        float time2 = 0.5f;
        float time3 = 0.2f;
        GameObject label = UnityHelpers.GameObjectExtensions.FindGameObjectWithNameInChilds(gameObject, "sprite");
        UISprite sprite = label.GetComponent<UISprite>();       
        sprite.alpha = 1;
        // Width starts at zero so every enable replays the animation from a collapsed sprite.
        sprite.width = 0;
        // The steps run 0 to 391.4 in 0.2 s, 391.4 to 412 in 0.5 s, then 412 to 1236 in 0.2 s: a
        // fast open, a slow creep and a fast final stretch. Casting to int drops fractions, so
        // 391.4 shows as 391.
        UnityHelpers.UpdateValue width1 = new UnityHelpers.UpdateValue(0, 391.4f, time1, delegate (float timeRate)
        {
            sprite.width = (int)timeRate;
        });
        UnityHelpers.UpdateValue width2 = new UnityHelpers.UpdateValue(391.4f, 412, time2, delegate(float timeRate)
        {
            sprite.width = (int)timeRate;
        });
        UnityHelpers.UpdateValue width3 = new UnityHelpers.UpdateValue(412, 1236, time3, delegate (float timeRate)
        {
            sprite.width = (int)timeRate;
        });
        UnityHelpers.Call disable = new UnityHelpers.Call(delegate()
        {
            gameObject.SetActive(false);
        });
        UnityHelpers.Sequence sequence1 = new UnityHelpers.Sequence(width1, width2, width3, disable);
        sequence1.Start(gameObject);
        // The wait equals the first two steps, 0.2 + 0.5 = 0.7 s, so the fade starts together with
        // the final stretch and lasts 0.2 × 0.5 = 0.1 s, leaving the sprite invisible halfway
        // through that stretch.
        UnityHelpers.DelayTime wait = new UnityHelpers.DelayTime(time1 + time2);
        UnityHelpers.FadeUISpriteTo fadeTo = new UnityHelpers.FadeUISpriteTo(0f, time3 * 0.5f);
        UnityHelpers.Sequence sequence2 = new UnityHelpers.Sequence(wait, fadeTo);
        sequence2.Start(label);
    }

    private void OnDisable()
    {
    }
}

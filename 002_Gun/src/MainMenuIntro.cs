/*
 * Slides each element in from off-screen whenever the menu is enabled, with each element's side
 * taken from the parallel sides array. Original local positions are captured on the first enable
 * only, so later enables ease back to the same spots. Each element gets a staggered Sequence of a
 * delay, a sound callback and an exponential ease to its stored position.
 */
using UnityEngine;
using UnityHelpers;

public class MainMenuIntro : MonoBehaviour
{
    public GameObject[] elements;
    public AudioClip sound;
    public int[] sides;

    private bool soundPlayed;

    private Vector3[] orgPositions;

    private void OnEnable()
    {
        // Both arrays are read by the same index, so a size mismatch skips the whole intro.
        if (elements.Length != sides.Length)
        {
            return;
        }

        if (orgPositions == null)
        {
            orgPositions = new Vector3[elements.Length];

            for (int i = 1; i <= elements.Length; i++)
            {
                var elem = elements[i - 1];
                orgPositions[i - 1] = elem.transform.localPosition;
            }
        }

        float delay = 0.2f;
        float step = 0.1f;

        for (int i = 1; i <= elements.Length; i++)
        {
            int side = sides[i - 1];
            var elem = elements[i - 1];
            var orgPos = orgPositions[i - 1];
            Vector3 dir = Vector3.up;
            // 1 is up, 2 down, 3 left, 4 right; any other value keeps up.
            switch (side)
            {
                case 1:
                    dir = Vector3.up;
                    break;
                case 2:
                    dir = Vector3.down;
                    break;
                case 3:
                    dir = Vector3.left;
                    break;
                case 4:
                    dir = Vector3.right;
                    break;
            }
            // The 2000-unit offset is added to the current position and then eased back to the
            // stored original over 0.3 s.
            elem.transform.localPosition += dir * 2000;

            // Delay grows by 0.1 s per element: 0.3 s for the first, 0.4 s for the second.
            var delayTime = 
                new DelayTime(delay + step * i);
            var moveLocalTo = 
                new MoveLocalTo(orgPos, 0.3f, true);
            EaseExponentialOut showNameExpo =
                new EaseExponentialOut(moveLocalTo);
            var call = new Call(() =>
            {
                if (!soundPlayed && sound)
                {
                    Delayed.Call(0.2f, () =>
                    {
                        NGUITools.PlaySound(sound);
                    });
                }
                // Flips on every element's callback, so the sound is queued 0.2 s later for the
                // first, third and every other element; the flag also carries over into the next
                // enable.
                soundPlayed = !soundPlayed;
            });
            var sequence = new Sequence(delayTime, call, showNameExpo);
            sequence.Start(elem);
        }
    }
}

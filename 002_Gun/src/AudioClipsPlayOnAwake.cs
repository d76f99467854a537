/*
 * On Awake, schedules each clip for NGUITools.PlaySound after its matching delay through
 * UnityHelpers.Delayed.Call; nothing is scheduled unless both arrays exist with equal length.
 */
using UnityEngine;

public class AudioClipsPlayOnAwake : MonoBehaviour
{
    public AudioClip[] clips;
    public float[] delays;

    private void Awake()
    {
        if (clips != null && delays != null && clips.Length == delays.Length)
        {
            for (int i = 0; i < clips.Length; i++)
            {
                AudioClip clip = clips[i];
                float delay = delays[i];

                UnityHelpers.Delayed.Call(delay, () =>
                {
                    NGUITools.PlaySound(clip);
                }, null);
            }
        }
    }
}

// Stand-in for Camera Path's CameraPathAnimator: keeps its play state and path position; moves no camera.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
    public bool isPlaying { get; private set; }
    public bool isPaused { get; private set; }
    public float percentage { get; private set; }

    public void Play()
    {
        isPlaying = true;
        isPaused = false;
    }

    public void Pause()
    {
        isPlaying = false;
        isPaused = true;
    }

    public void Stop()
    {
        isPlaying = false;
        isPaused = false;
        percentage = 0f;
    }

    public void Seek(float value)
    {
        percentage = Mathf.Clamp01(value);
    }
}

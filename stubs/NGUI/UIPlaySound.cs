// Stand-in for NGUI's UIPlaySound: plays its clip through NGUITools.PlaySound (nothing is heard) on its trigger.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    /// <summary>
    /// There is no OnHover handler, so OnMouseOver and OnMouseOut never play here, unlike NGUI's
    /// UIPlaySound.
    /// </summary>
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, Custom, OnEnable, OnDisable }

    public AudioClip audioClip;
    public Trigger trigger = Trigger.OnClick;
    public float volume = 1f;
    public float pitch = 1f;

    public void Play()
    {
        NGUITools.PlaySound(audioClip, volume, pitch);
    }

    private void OnClick()
    {
        if (trigger == Trigger.OnClick && enabled) Play();
    }

    private void OnPress(bool isPressed)
    {
        if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Play();
    }

    private void OnEnable()
    {
        if (trigger == Trigger.OnEnable) Play();
    }

    private void OnDisable()
    {
        if (trigger == Trigger.OnDisable) Play();
    }
}

/*
 * Lets named events play, pause and seek the CameraPathAnimator on the same object. Handlers are
 * registered under the configurable names in Awake and removed in OnDestroy, and they use the
 * animator fetched in Start, so they expect Start to have run first.
 */
using UnityEngine;

public class CameraPathStartStop : MonoBehaviour {

    CameraPathAnimator cpa;
    public string eventNameOn = "On";
    public string eventNameOff = "Off";
    public string eventNameSetSeek = "ss";

    void Awake() {
        RegisterEvents();
    }

    void Start () {
        cpa = GetComponent <CameraPathAnimator> ();
    }

    void RegisterEvents() {
        EvtBase<EvtDelegate>.Register(eventNameOn, On);
        EvtBase<EvtDelegate>.Register(eventNameOff, Off);
        EvtBase<EvtDelegate<string>>.Register(eventNameSetSeek, SetSeek);
    }

    void UnregisterEvents() {
        EvtBase<EvtDelegate>.Unregister(eventNameOn, On);
        EvtBase<EvtDelegate>.Unregister(eventNameOff, Off);
        EvtBase<EvtDelegate<string>>.Unregister(eventNameSetSeek, SetSeek);
    }


    void OnDestroy() {
        UnregisterEvents();
    }

    void On() {
        cpa.Play();
    }

    void Off() {
        cpa.Pause();
    }

    /// <summary>
    /// float.Parse uses the current culture and throws on text that is not a number.
    /// </summary>
    void SetSeek(string seek) {
        float seekValue = float.Parse(seek);
        cpa.Seek(seekValue);
    }



}

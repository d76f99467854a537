/*
 * Turns configured GameObjects on or off when named events fire. On Awake, each valid config gets
 * two closures registered, one enabling and one disabling its object. On OnDestroy, those same
 * delegate instances are unregistered and cleared.
 */
using UnityEngine;
using System;

public class EventActivator : MonoBehaviour {
    [Serializable]
    public class ActivationConfig {
        public GameObject go;
        public string enableEventName = string.Empty;
        public string disableEventName = string.Empty;
        [NonSerialized]
        public EvtDelegate enableCallback = null;
        [NonSerialized]
        public EvtDelegate disableCallback = null;
    }

    [SerializeField]
    public ActivationConfig[] configs;

    void Awake() {
        RegisterEvents();
    }

    void OnDestroy() {
        UnregisterEvents();
    }

    private void RegisterEvents() {
        if (configs != null) {
            for (int i=0,len=configs.Length;i<len;++i) {
                var config = configs[i];
                // A config is used only if it has both event names and a target object.
                // UnregisterEvents applies the same filter, so both loops handle the same configs.
                if (config == null || string.IsNullOrEmpty(config.enableEventName) ||
                    string.IsNullOrEmpty(config.disableEventName) || config.go == null) continue;

                // config is declared inside the loop, so each closure toggles its own object
                // rather than the last one.
                config.enableCallback = () => {
                    config.go.SetActive(true);
                };

                config.disableCallback = () => {
                    config.go.SetActive(false);
                };

                EvtBase<EvtDelegate>.Register(config.enableEventName, config.enableCallback);
                EvtBase<EvtDelegate>.Register(config.disableEventName, config.disableCallback);
            }
        }
    }

    private void UnregisterEvents() {
        if (configs != null) {
            for (int i=0,len=configs.Length;i<len;++i) {
                var config = configs[i];
                if (config == null || string.IsNullOrEmpty(config.enableEventName) ||
                    string.IsNullOrEmpty(config.disableEventName) || config.go == null) continue;
                
                // Removal relies on the stored delegate instances being identical to those
                // registered.
                EvtBase<EvtDelegate>.Unregister(config.enableEventName, config.enableCallback);
                EvtBase<EvtDelegate>.Unregister(config.disableEventName, config.disableCallback);
                config.enableCallback = null;
                config.disableCallback = null;
            }
        }
    }
}

// Stand-in for Unity's UnityEngine.Input: there is no device; a test sets touches, mouse, keys, axes and sensors. Down/Up states last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Touch[] touchList = new Touch[0];
        private static FrameEnd frameEnd;

        /// <summary>
        /// The setters on mousePosition, acceleration and deviceOrientation are test hooks; in
        /// Unity these three are read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static Compass compass { get; } = new Compass();

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Length)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touchList[index];
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // The one virtual button the game reads, as Unity's default input settings define it.
        public static bool GetButtonDown(string buttonName)
        {
            if (buttonName != "Fire1")
            {
                throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            }
            return GetKeyDown(KeyCode.LeftControl) || GetKeyDown(KeyCode.Mouse0);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            // An axis that was never set gives 0 here, unlike Unity, which throws an
            // ArgumentException for an axis not defined in its input settings.
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        // Test hooks: the touches stay until set again.
        public static void SetTouches(params Touch[] newTouches)
        {
            touchList = newTouches ?? new Touch[0];
        }

        public static void SetKeyDown(KeyCode key)
        {
            if (held.Add(key))
            {
                down.Add(key);
                WatchFrameEnd();
            }
        }

        public static void SetKeyUp(KeyCode key)
        {
            if (held.Remove(key))
            {
                up.Add(key);
                WatchFrameEnd();
            }
        }

        public static void SetMouseButtonDown(int button) { SetKeyDown(KeyCode.Mouse0 + button); }

        public static void SetMouseButtonUp(int button) { SetKeyUp(KeyCode.Mouse0 + button); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        // Back to no input at all.
        public static void ResetInput()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }

        private static void WatchFrameEnd()
        {
            if (frameEnd == null)
            {
                var go = new GameObject("Input frame end");
                Object.DontDestroyOnLoad(go);
                frameEnd = go.AddComponent<FrameEnd>();
            }
        }

        // Clears the one-frame Down/Up states at the end of each frame.
        private class FrameEnd : MonoBehaviour
        {
            private void LateUpdate()
            {
                down.Clear();
                up.Clear();
            }
        }
    }
}

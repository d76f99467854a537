// Stand-in for Unity's input value types (KeyCode, Touch, TouchPhase, DeviceOrientation, Gyroscope, Compass): plain values a test may set.
namespace UnityEngine
{
    // Unity's numeric values, for the keys the game and the input stand-in use.
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        BackQuote = 96,
        K = 107,
        N = 110,
        R = 114,
        T = 116,
        KeypadEnter = 271,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 rotationRateUnbiased { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public Vector3 rawVector { get; set; }
    }
}

// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIContent, GUILayoutOption): keeps colours, runs window functions, draws nothing and is never clicked.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public string tooltip;

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }
    }

    // Layout sizes mean nothing where nothing is laid out.
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        public static bool Button(Rect position, string text) { return false; }

        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }

        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }

        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return value; }

        public static void Label(string text, params GUILayoutOption[] options) { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }

        public static void EndHorizontal() { }

        public static void BeginVertical(params GUILayoutOption[] options) { }

        public static void EndVertical() { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }

        public static void EndScrollView() { }

        /// <summary>
        /// Calls the window function once, right away, and returns screenRect unchanged. Unity
        /// calls it during its own GUI event passes and returns the rectangle as its layout sized
        /// it.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }
    }
}

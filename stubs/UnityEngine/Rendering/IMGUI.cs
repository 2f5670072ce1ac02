// Stand-in for UnityEngine (Unity engine): IMGUI. Draws nothing; a Button or Toggle answers the host's click on its label. Not Unity's code.
namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public sealed class Event
    {
        /// <summary>
        /// This is one static object that is never updated here; Unity sets Event.current to the
        /// event being processed on each GUI call.
        /// </summary>
        public static Event current { get; } = new Event();
        public KeyCode keyCode { get; set; }
    }

    public static class GUI
    {
        static int s_ChangedFrame = -1;

        public static Color color { get; set; } = Color.white;
        public static bool changed
        {
            get { return s_ChangedFrame == Time.frameCount; }
            set { s_ChangedFrame = value ? Time.frameCount : -1; }
        }

        internal static bool Clicked(string text)
        {
            if (text == null || Host.ClickedLabel != text) return false;
            changed = true;
            return true;
        }

        public static bool Button(Rect position, string text) { return Clicked(text); }
        public static bool Toggle(Rect position, bool value, string text) { return Clicked(text) ? !value : value; }
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, int maxLength) { return text; }
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}

// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUIUtility, TextEditor, Event), Cursor and
// Gizmos: drawing is a no-op; the clipboard is kept in memory (GUIUtility.systemCopyBuffer).
namespace UnityEngine
{
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text { get; set; } = "";
        public void Copy() { GUIUtility.systemCopyBuffer = text; }
        public bool Paste() {
            string s = GUIUtility.systemCopyBuffer;
            if (string.IsNullOrEmpty(s)) return false;
            text = s;
            return true;
        }
    }

    public sealed class Event
    {
        public static Event current { get; set; }
    }
}

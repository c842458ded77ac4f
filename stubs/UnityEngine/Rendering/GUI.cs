// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin) and Font: OnGUI is not run
// here, so the calls draw nothing and return their defaults (no click, scroll position unchanged).
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class GUIContent
    {
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        // A rough measure: half the font size per character, one line high.
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2((content?.text?.Length ?? 0) * size * 0.5f, size * 1.5f);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; } = new Font("Arial");
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin s_Skin;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = new GUISkin()); } set { s_Skin = value; } }
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// No call here ever sets this, whereas Unity sets it to true when a control's value
        /// changes during OnGUI.
        /// </summary>
        public static bool changed { get; set; }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return selected; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}

// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent) and RectOffset:
// OnGUI code runs, nothing is drawn or clicked, so buttons return false and fields return their values unchanged.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset : IInstantiateCopy
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public object CopyForInstantiate() { return new RectOffset(left, right, top, bottom); }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset border = new RectOffset();
        public float fixedWidth;
        public float fixedHeight;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
    }

    /// <summary>A skin: the styles the GUI controls use by default, plus custom ones.</summary>
    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];
    }

    public sealed class GUILayoutOption
    {
        internal readonly string type;
        internal readonly float value;
        internal GUILayoutOption(string type, float value) { this.type = type; this.value = value; }
    }

    public static class GUI
    {
        static readonly GUISkin s_DefaultSkin = new GUISkin { name = "DefaultSkin" };
        static GUISkin s_Skin;

        /// <summary>Setting null goes back to the built-in skin.</summary>
        public static GUISkin skin { get { return s_Skin ?? s_DefaultSkin; } set { s_Skin = value; } }
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static int depth;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
    }
}

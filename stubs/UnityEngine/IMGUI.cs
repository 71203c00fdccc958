// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle) and RectOffset:
// OnGUI code runs and nothing is drawn; the labels and buttons of the frame's OnGUI are kept as text, a button the host
// clicks returns true in the next frame, and fields return their values unchanged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset : IInstantiateCopy
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public object CopyForInstantiate(Func<Object, Object> remap) { return new RectOffset(left, right, top, bottom); }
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
        public GUIStyleState normal = new GUIStyleState();
    }

    /// <summary>A skin: the styles the GUI controls use by default, plus custom ones.</summary>
    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box" };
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
        public static Color backgroundColor = Color.white;
    }

    public static class GUILayout
    {
        static readonly List<string> s_Drawn = new List<string>();
        static string s_Clicked;
        static int s_ClickedNumber;
        static int s_ClickFrame = -1;

        /// <summary>Stand-in only: what the last frame's OnGUI drew, in order: a label's text, or "TEXT [button]".</summary>
        public static IReadOnlyList<string> drawn { get { return s_Drawn; } }

        /// <summary>
        /// Stand-in only: clicks the number-th (from 1) button of the last frame with that text; it returns true in the
        /// next frame. False when there is none.
        /// </summary>
        public static bool Click(string text, int number)
        {
            if (s_Drawn.Count(d => string.Equals(d, text + " [button]", StringComparison.OrdinalIgnoreCase)) < number) return false;
            s_Clicked = text;
            s_ClickedNumber = number;
            s_ClickFrame = Time.frameCount + 1;
            return true;
        }

        internal static void BeginFrame() { s_Drawn.Clear(); }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { s_Drawn.Add(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { s_Drawn.Add(text); }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            s_Drawn.Add(text + " [button]");
            return Time.frameCount == s_ClickFrame && string.Equals(text, s_Clicked, StringComparison.OrdinalIgnoreCase) && --s_ClickedNumber == 0;
        }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
    }
}

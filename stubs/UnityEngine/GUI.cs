// Stand-in for the Unity engine's immediate-mode GUI. It draws nothing: each control call adds one control to the
// current frame's list, a window runs its function in place, and the one input of a frame, set by Player.RunFrame,
// reaches the control it names by number. Every other call returns the value it was given, or false.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class GUIControl
    {
        public readonly string kind;
        public readonly string text;
        public readonly bool image;

        public GUIControl(string kind, string text, bool image)
        {
            this.kind = kind;
            this.text = text;
            this.image = image;
        }

        public override string ToString()
        {
            return image ? kind + " [image]" : kind + " " + text;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        internal static List<GUIControl> controls = new List<GUIControl>();
        static int inputControl = -1;
        static string inputText;

        public static int depth { get; set; }

        internal static void BeginFrame(int control, string text)
        {
            controls = new List<GUIControl>();
            inputControl = control;
            inputText = text;
        }

        // Adds the control and tells whether this frame's input names it.
        static bool Add(string kind, string text, bool image)
        {
            controls.Add(new GUIControl(kind, text, image));
            return controls.Count - 1 == inputControl;
        }

        static bool Clicked(string kind, string text, bool image)
        {
            return Add(kind, text, image) && inputText == null;
        }

        static string Field(string kind, string text, string shown)
        {
            return Add(kind, shown, false) && inputText != null ? inputText : text;
        }

        public static void Label(Rect position, string text)
        {
            Add("Label", text, false);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Add("Label", text, false);
        }

        public static void Label(Rect position, Texture2D image, GUIStyle style)
        {
            Add("Label", null, true);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Clicked("Button", text, false);
        }

        public static bool Button(Rect position, Texture2D image, GUIStyle style)
        {
            return Clicked("Button", null, true);
        }

        public static string TextField(Rect position, string text)
        {
            return Field("TextField", text, text);
        }

        public static string TextArea(Rect position, string text)
        {
            return Field("TextArea", text, text);
        }

        public static string PasswordField(Rect position, string password, char maskChar)
        {
            return Field("PasswordField", password, new string(maskChar, password.Length));
        }

        // As the engine's slider does, a value set from outside its range is clamped into it.
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            float input;
            if (Add("HorizontalSlider", value.ToString(CultureInfo.InvariantCulture), false)
                && float.TryParse(inputText, NumberStyles.Float, CultureInfo.InvariantCulture, out input))
            {
                return Math.Clamp(input, leftValue, rightValue);
            }
            return value;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture2D image, GUIStyle style)
        {
            Add("Window", null, true);
            func(id);
            return clientRect;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BringWindowToFront(int windowID)
        {
        }

        public static void FocusWindow(int windowID)
        {
        }
    }
}

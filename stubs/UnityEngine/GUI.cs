// A plain stand-in for the Unity engine's input, immediate-mode GUI, screen and console: the host sets the input of
// each frame, and the GUI records each control drawn, answering from that input, and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        LeftControl,
        LeftShift,
        O,
        P
    }

    public static class Input
    {
        static readonly HashSet<object> held = new HashSet<object>();
        static readonly HashSet<object> down = new HashSet<object>();
        static readonly HashSet<object> up = new HashSet<object>();

        // Pixels from the bottom left of the screen.
        public static Vector3 mousePosition { get; set; }
        public static float scrollWheel { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(button);
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        /// <summary>
        /// Every other axis name gives 0 here; Unity reads its configured axes and throws for a
        /// name that isn't set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollWheel : 0;

        // A key or mouse button (its number) goes down or up in this frame.
        public static void Press(object keyOrButton)
        {
            held.Add(keyOrButton);
            down.Add(keyOrButton);
        }

        public static void Release(object keyOrButton)
        {
            held.Remove(keyOrButton);
            up.Add(keyOrButton);
        }

        public static void EndFrame()
        {
            down.Clear();
            up.Clear();
            scrollWheel = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 800 here; Unity reports the real size of the game view or window.
        /// </summary>
        public static int width => 1280;
        public static int height => 800;
    }

    public static class GUI
    {
        static Rect? focused;

        // The controls drawn in this frame, one line each.
        public static List<string> drawn { get; } = new List<string>();

        // The text typed in this frame: the focused text field's whole new content.
        public static string typed { get; set; }

        static Vector2 mouse => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        static bool Pressed(Rect position) => Input.GetMouseButtonDown(0) && position.Contains(mouse);

        static void Draw(string kind, Rect position, object content)
        {
            drawn.Add(kind + " " + position + " " + content);
        }

        public static void Box(Rect position, string text) => Draw("Box", position, text);

        public static void Label(Rect position, string text) => Draw("Label", position, text);

        public static bool Button(Rect position, string text)
        {
            Draw("Button", position, text);
            // True in the frame that button 0 goes down inside it here; Unity's button reports a
            // click when the mouse is released over it.
            return Pressed(position);
        }

        public static int Toolbar(Rect position, int selected, string[] texts)
        {
            if (Pressed(position)) selected = (int)((mouse.x - position.x) / position.width * texts.Length);
            Draw("Toolbar", position, string.Join("|", texts) + " " + texts[selected]);
            return selected;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (Input.GetMouseButton(0) && position.Contains(mouse)) value = leftValue + (rightValue - leftValue) * (mouse.x - position.x) / position.width;
            Draw("Slider", position, value);
            return value;
        }

        public static string TextArea(Rect position, string text) => Text("TextArea", position, text);

        public static string TextField(Rect position, string text) => Text("TextField", position, text);

        static string Text(string kind, Rect position, string text)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (position.Contains(mouse)) focused = position;
                else if (focused.Equals(position)) focused = null;
            }
            if (typed != null && focused.Equals(position))
            {
                text = typed;
                typed = null;
            }
            Draw(kind, position, text);
            return text;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; }
    }

    public class TextEditor
    {
        public GUIContent content { get; set; }

        /// <summary>
        /// Selects nothing here, and Copy takes the whole content regardless; Unity's TextEditor
        /// copies only the selected text.
        /// </summary>
        public void SelectAll()
        {
        }

        public void Copy()
        {
            GUIUtility.systemCopyBuffer = content.text;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

// Stand-in for the Unity engine: Input. There is no device: the host sets the input for one frame (a key or a mouse
// button pressed and released, a drag, touches) before running it, and Engine.Frame() clears it at the end of the
// frame (Input.EndFrame). The mouse position stays where the host left it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keys.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttons.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return buttons.Contains(button); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }

        // ---- the host's side: input for the next frame ----
        /// <summary>The key is pressed and released during the next frame (GetKeyDown and GetKeyUp are true).</summary>
        public static void SetKey(KeyCode key) { keys.Add(key); }
        /// <summary>A one-finger drag by (dx, dy) pixels during the next frame: the mouse moves with button 0 held, the
        /// "Mouse X"/"Mouse Y" axes give the move, and one touch moves.</summary>
        public static void SetDrag(float dx, float dy)
        {
            var from = (Vector2)mousePosition;
            mousePosition = from + new Vector2(dx, dy);
            buttons.Add(0);
            axes["Mouse X"] = dx;
            axes["Mouse Y"] = dy;
            touches = new[] { new Touch { fingerId = 0, phase = TouchPhase.Moved, position = mousePosition, deltaPosition = new Vector2(dx, dy) } };
        }
        /// <summary>Clears the one-frame input; Engine.Frame() calls it at the end of each frame.</summary>
        public static void EndFrame() { keys.Clear(); buttons.Clear(); axes.Clear(); touches = new Touch[0]; }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }
}

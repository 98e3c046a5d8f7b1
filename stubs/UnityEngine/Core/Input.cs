// Stand-in for Unity's legacy UnityEngine.Input, KeyCode and Touch (engine not available here); the host feeds it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only three of Unity's Touch members are here. Unity's Touch also carries deltas, tap count,
    /// pressure and more.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), frameHeld = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        /// <summary>
        /// Both mouse values have setters here so the host can feed them. In Unity they are
        /// read-only and come from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static void SetKeyHeld(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }
        public static void SetMouseButtonHeld(int button, bool isHeld) { SetKeyHeld(KeyCode.Mouse0 + button, isHeld); }

        internal static void BeginFrame()
        {
            frameHeld.Clear(); frameHeld.UnionWith(held);
            down.Clear(); down.UnionWith(frameHeld.Where(k => !prev.Contains(k)));
            up.Clear(); up.UnionWith(prev.Where(k => !frameHeld.Contains(k)));
            prev.Clear(); prev.UnionWith(frameHeld);
        }
        internal static void Reset()
        {
            held.Clear(); frameHeld.Clear(); prev.Clear(); down.Clear(); up.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
            simulateMouseWithTouches = true;
        }

        public static bool GetKey(KeyCode key) { return frameHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
    }

    // Unity's values, for the keys the project, the start's maps and its `key` command use.
    public enum KeyCode
    {
        None = 0, C = 99, G = 103, U = 117, KeypadEnter = 271, LeftShift = 304, LeftControl = 306, LeftAlt = 308, Mouse0 = 323,
    }
}

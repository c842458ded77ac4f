// Stand-in for UnityEngine.Input: reads a key, mouse and axis state that the host sets
// (Input.SetKey / SetAxis / mousePosition); "down" and "up" last for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Equals = 61,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch { public int fingerId; public Vector2 position; public TouchPhase phase; }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static bool s_Hooked;

        /// <summary>The host's part: press or release a key (or a mouse button as KeyCode.Mouse0..2).</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            Hook();
            if (pressed && s_Held.Add(key)) s_Down.Add(key);
            if (!pressed && s_Held.Remove(key)) s_Up.Add(key);
        }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.FrameEnded += () => { s_Down.Clear(); s_Up.Clear(); inputString = ""; };
            Engine.ResetHooks += () => { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); s_Hooked = false; };
        }

        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";
        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
        /// <summary>
        /// Touch is never reported here: the count is fixed at 0 and touches is always empty,
        /// unlike Unity on touch devices.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An axis never set gives 0 here, where Unity throws for an axis name that is not set up;
        /// GetAxisRaw returns this same unsmoothed value.
        /// </summary>
        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
    }

    public struct Resolution { public int width; public int height; public int refreshRate; public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; } }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } }; } }
        /// <summary>
        /// The new size takes effect at once here; Unity applies it when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
    }
}

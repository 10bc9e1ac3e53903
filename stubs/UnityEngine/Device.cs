// Stand-ins for Unity's Screen, Input, SystemInfo, QualitySettings and LayerMask. The host sets the
// screen size and feeds touches and keys into Input; per-frame key and button states clear at the
// end of each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain fields that the host sets, whereas Unity's Screen.width and
        /// Screen.height are read-only and report the real display.
        /// </summary>
        public static int width = 480;
        public static int height = 800;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> ms_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> ms_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> ms_up = new HashSet<KeyCode>();
        private static Touch[] ms_touches = new Touch[0];

        public static bool simulateMouseWithTouches { get; set; }
        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// Always false here, whereas Unity returns true when a mouse device is attached.
        /// </summary>
        public static bool mousePresent
        {
            get { return false; }
        }

        public static Touch[] touches
        {
            get { return ms_touches.ToArray(); }
        }

        public static int touchCount
        {
            get { return ms_touches.Length; }
        }

        public static bool anyKeyDown
        {
            get { return ms_down.Count > 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return ms_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return ms_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return ms_up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>The host's part: a key or button goes down for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            ms_held.Add(key);
            ms_down.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            ms_held.Remove(key);
            ms_up.Add(key);
        }

        /// <summary>The host's part: the touches of the next frame.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            ms_touches = touches;
        }

        internal static void EndFrame()
        {
            ms_down.Clear();
            ms_up.Clear();
            ms_touches = ms_touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for this machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public static class QualitySettings
    {
        public static readonly string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        private static int ms_level = 3;

        public static int GetQualityLevel()
        {
            return ms_level;
        }

        /// <summary>
        /// The applyExpensiveChanges argument is ignored here, whereas Unity uses it to decide
        /// whether costly settings, such as anti-aliasing, are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            ms_level = Mathf.Clamp(index, 0, names.Length - 1);
        }

        public static void DecreaseLevel(bool applyExpensiveChanges)
        {
            SetQualityLevel(ms_level - 1, applyExpensiveChanges);
        }
    }

    public struct LayerMask
    {
        private static readonly string[] ms_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>
        /// Only the built-in layer names are known here, so a user-defined layer name gives -1, the
        /// same result Unity gives for a name that is not defined.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(ms_names, layerName);
        }
    }
}

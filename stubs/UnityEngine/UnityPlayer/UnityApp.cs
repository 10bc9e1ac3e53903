// Stand-in for the WP8 Unity player's UnityApp: the app shell hands it the bridge, the screen's
// size and orientation, touches and the Back key; the player loads the game's first scene once it
// has its drawing surface, and runs a frame each time the host steps it. Work handed to the app
// (Unity's) thread runs at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityPlayer
{
    public static class UnityApp
    {
        /// <summary>The scene the game starts with.</summary>
        public const string FirstScene = "TitleScene";

        private static readonly Queue<Action> ms_pending = new Queue<Action>();
        private static Action ms_loadedCallback;
        private static bool ms_hasSurface;
        private static bool ms_started;
        private static bool ms_paused;

        public static BridgeInterface.IBridge Bridge { get; private set; }

        public static void SetBridge(BridgeInterface.IBridge bridge)
        {
            Bridge = bridge;
        }

        public static void SetLoadedCallback(Action callback)
        {
            ms_loadedCallback = callback;
        }

        public static void SetNativeResolution(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void SetRenderResolution(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Takes the phone's page orientation (1 portrait, 2 landscape, 18 landscape left, 34 landscape right, 5 portrait up, 9 portrait down).</summary>
        public static void SetOrientation(int orientation)
        {
            bool landscape = (orientation & 2) != 0;
            Screen.orientation = orientation == 34 ? ScreenOrientation.LandscapeRight
                : landscape ? ScreenOrientation.LandscapeLeft
                : orientation == 9 ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
            int longSide = Math.Max(Screen.width, Screen.height);
            int shortSide = Math.Min(Screen.width, Screen.height);
            Screen.width = landscape ? longSide : shortSide;
            Screen.height = landscape ? shortSide : longSide;
        }

        /// <summary>What draws the game on the page's surface; handing it over lets the player start.</summary>
        public static object GetBackgroundContentProvider()
        {
            ms_hasSurface = true;
            return Bridge;
        }

        /// <summary>Carries the surface's touches (finger id, phase 0 down / 1 move / 2 up, x, y in pixels from the top left) into Input.</summary>
        public static Action<int, int, double, double> GetManipulationHandler()
        {
            return Touch;
        }

        private static void Touch(int fingerId, int phase, double x, double y)
        {
            var touches = new List<UnityEngine.Touch>(Input.touches);
            int index = touches.FindIndex(t => t.fingerId == fingerId);
            Vector2 position = new Vector2((float)x, Screen.height - (float)y);
            UnityEngine.Touch touch = index >= 0 ? touches[index] : new UnityEngine.Touch { fingerId = fingerId, position = position, tapCount = 1 };
            touch.deltaPosition = position - touch.position;
            touch.position = position;
            touch.phase = phase == 0 ? TouchPhase.Began : phase == 1 ? TouchPhase.Moved : TouchPhase.Ended;
            if (index >= 0)
            {
                touches[index] = touch;
            }
            else
            {
                touches.Add(touch);
            }
            Input.SetTouches(touches.ToArray());
        }

        /// <summary>The Back key reaches the scripts as Escape; the player keeps it, and the app ends only through Application.Quit.</summary>
        public static bool BackButtonPressed()
        {
            Input.PressKey(KeyCode.Escape);
            BeginInvoke(() => Input.ReleaseKey(KeyCode.Escape));
            return true;
        }

        public static void Deactivate()
        {
            SetPaused(true);
        }

        public static void Activate()
        {
            SetPaused(false);
        }

        public static void Obscure(bool withLockScreen)
        {
            EngineLoop.SendToAll("OnApplicationFocus", false);
        }

        public static void UnObscure()
        {
            EngineLoop.SendToAll("OnApplicationFocus", true);
        }

        private static void SetPaused(bool paused)
        {
            if (paused != ms_paused)
            {
                ms_paused = paused;
                EngineLoop.SendToAll("OnApplicationPause", paused);
                EngineLoop.SendToAll("OnApplicationFocus", !paused);
            }
        }

        public static void Quit()
        {
            Application.Quit();
        }

        public static bool IsPaused
        {
            get { return ms_paused; }
        }

        /// <summary>
        /// The host's part: runs one frame of the player. The first one, once the page has handed
        /// the surface over, loads the first scene and then reports the player loaded.
        /// </summary>
        public static void Step()
        {
            if (!ms_hasSurface || ms_paused)
            {
                return;
            }
            if (!ms_started)
            {
                ms_started = true;
                Application.LoadLevel(FirstScene);
                EngineLoop.Frame();
                if (ms_loadedCallback != null)
                {
                    ms_loadedCallback();
                }
                return;
            }
            EngineLoop.Frame();
        }

        /// <summary>A fresh player, not yet given its surface.</summary>
        internal static void Reset()
        {
            ms_hasSurface = false;
            ms_started = false;
            ms_paused = false;
            ms_loadedCallback = null;
            lock (ms_pending)
            {
                ms_pending.Clear();
            }
        }

        public static void BeginInvoke(Action callback)
        {
            lock (ms_pending)
            {
                ms_pending.Enqueue(callback);
            }
        }

        /// <summary>Runs what was handed to the app thread, including what that work hands on.</summary>
        internal static void RunPending()
        {
            while (true)
            {
                Action next;
                lock (ms_pending)
                {
                    if (ms_pending.Count == 0)
                    {
                        return;
                    }
                    next = ms_pending.Dequeue();
                }
                next();
            }
        }
    }
}

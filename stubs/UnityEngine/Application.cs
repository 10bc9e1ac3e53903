// Stand-in for Unity's Application on the WP8 player: the data folder, scene loading through the
// builders the host registers, OpenURL (recorded and printed) and Quit.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly List<KeyValuePair<string, Action>> ms_levels = new List<KeyValuePair<string, Action>>();
        private static string ms_pendingLevel;
        private static bool ms_pendingAdditive;

        /// <summary>Every address OpenURL was asked to open, oldest first.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isQuitting { get; private set; }

        public static bool runInBackground { get; set; }

        public static string loadedLevelName { get; private set; }

        public static int loadedLevel { get; private set; }

        /// <summary>
        /// The data folder: the UNITY_DATA_PATH environment variable, else "data" under the
        /// current folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                // Read from an environment variable here, unlike Unity, which gives a fixed folder
                // for each app.
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Directory.GetCurrentDirectory(), "data");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The host's part: what builds a scene when the game loads it by name.</summary>
        public static void RegisterLevel(string name, Action build)
        {
            ms_levels.RemoveAll(l => l.Key == name);
            ms_levels.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void LoadLevel(string name)
        {
            ms_pendingLevel = name;
            ms_pendingAdditive = false;
        }

        public static void LoadLevelAdditive(string name)
        {
            ms_pendingLevel = name;
            ms_pendingAdditive = true;
        }

        /// <summary>Loads the level asked for during the last frame.</summary>
        internal static void LoadPendingLevel()
        {
            if (ms_pendingLevel == null)
            {
                return;
            }
            string name = ms_pendingLevel;
            ms_pendingLevel = null;
            // An unknown name still clears the scene and loads empty here, with loadedLevel set to
            // -1, unlike Unity, which logs an error and keeps the current scene.
            int index = ms_levels.FindIndex(l => l.Key == name);
            if (!ms_pendingAdditive)
            {
                foreach (GameObject go in GameObject.AllObjects())
                {
                    if (go.transform.parent == null && !go.m_keepOnLoad)
                    {
                        Object.DestroyImmediate(go);
                    }
                }
                loadedLevelName = name;
                loadedLevel = index;
                Time.LevelLoaded();
            }
            if (index < 0)
            {
                Console.WriteLine("Level '" + name + "' has no builder: it loads empty.");
            }
            else
            {
                ms_levels[index].Value();
            }
            EngineLoop.SendToAll("OnLevelWasLoaded", index);
        }

        internal static void ResetLevels()
        {
            ms_pendingLevel = null;
            loadedLevelName = null;
            loadedLevel = 0;
            isQuitting = false;
        }

        public static void OpenURL(string url)
        {
            // Only recorded and printed here, unlike Unity, which opens the address in the
            // system's browser.
            OpenedURLs.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            if (!isQuitting)
            {
                isQuitting = true;
                EngineLoop.SendToAll("OnApplicationQuit", null);
                PlayerPrefs.Save();
            }
        }
    }
}

// Stand-in for Unity's Resources: prefabs come from builders the host registers (built once, out of
// the scene) and text assets from files under the resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        public TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes;
        }

        public string text
        {
            get { return new System.Text.UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Func<Object>> ms_builders = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> ms_loaded = new Dictionary<string, Object>();

        /// <summary>
        /// The resources folder: the UNITY_RESOURCES_PATH environment variable, else "Resources"
        /// beside the program.
        /// </summary>
        public static string FolderPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Resources") : path;
            }
        }

        /// <summary>The host's part: what builds the asset loaded under a name.</summary>
        public static void Register(string path, Func<Object> build)
        {
            ms_builders[path] = build;
            ms_loaded.Remove(path);
        }

        public static Object Load(string path)
        {
            Object loaded;
            if (ms_loaded.TryGetValue(path, out loaded) && loaded)
            {
                return loaded;
            }
            Func<Object> build;
            if (ms_builders.TryGetValue(path, out build))
            {
                bool outer = GameObject.ms_buildingAsset;
                GameObject.ms_buildingAsset = true;
                try
                {
                    loaded = build();
                }
                finally
                {
                    GameObject.ms_buildingAsset = outer;
                }
            }
            else
            {
                string file = Directory.Exists(FolderPath)
                    ? Directory.GetFiles(FolderPath, "*", SearchOption.AllDirectories)
                        .FirstOrDefault(f => Path.ChangeExtension(Path.GetRelativePath(FolderPath, f), null).Replace('\\', '/') == path)
                    : null;
                // Every file found this way loads as a TextAsset, whatever its extension; Unity
                // imports images, audio and other kinds as their own asset types.
                loaded = file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            if (loaded != null)
            {
                ms_loaded[path] = loaded;
            }
            return loaded;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object loaded = Load(path);
            return systemTypeInstance.IsInstanceOfType(loaded) ? loaded : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Every live object of the type, loaded assets and inactive objects too.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            IEnumerable<Object> assets = ms_loaded.Values.Where(o => o).SelectMany(o => o is GameObject
                ? ((GameObject)o).transform.SelfAndDescendants().SelectMany(t => t.gameObject.AllOfType(type))
                : (type.IsInstanceOfType(o) ? new[] { o } : new Object[0]));
            return GameObject.SceneObjects(true).SelectMany(go => go.AllOfType(type)).Concat(assets).ToArray();
        }

        /// <summary>
        /// This stub drops any cached object here, a prefab GameObject included, whereas Unity
        /// refuses UnloadAsset on GameObjects and components.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (string key in ms_loaded.Where(p => p.Value == assetToUnload).Select(p => p.Key).ToArray())
            {
                ms_loaded.Remove(key);
            }
        }
    }
}

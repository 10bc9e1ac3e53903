// Where the stand-ins keep their files: the data folder and the settings files that ship beside them.
using System;
using System.Collections.Generic;
using System.IO;

namespace WindowsPhone
{
    internal static class StandInFiles
    {
        /// <summary>
        /// The data folder: the UNITY_DATA_PATH environment variable, else "data" under the current
        /// folder (the same folder as the engine stand-in's Application.persistentDataPath).
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Directory.GetCurrentDirectory(), "data");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string InDataFolder(string name)
        {
            return Path.Combine(DataFolder, name);
        }

        /// <summary>A settings file: the copy in the data folder if there is one, else the one shipped under Settings.</summary>
        public static string SettingsFile(string name)
        {
            string own = InDataFolder(name);
            return File.Exists(own) ? own : Path.Combine(AppContext.BaseDirectory, "Settings", name);
        }

        /// <summary>The lines of a settings file, without blank lines and # comments.</summary>
        public static IEnumerable<string> SettingsLines(string name)
        {
            foreach (string raw in File.ReadAllLines(SettingsFile(name)))
            {
                string line = raw.Trim();
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    yield return line;
                }
            }
        }

        public static void AppendLine(string name, string line)
        {
            lock (typeof(StandInFiles))
            {
                File.AppendAllText(InDataFolder(name), line + Environment.NewLine);
            }
        }
    }
}

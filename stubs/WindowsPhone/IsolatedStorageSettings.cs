// Stand-in for the phone's application settings store (IsolatedStorageSettings.ApplicationSettings): kept in
// the file "__ApplicationSettings" under the data folder, written on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The phone's IsolatedStorageSettings is a full IDictionary&lt;string, object&gt; with Add,
    /// Contains, Keys, Count and Clear. This stub offers only the indexer, Remove and TryGetValue.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings ms_application;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (ms_application == null)
                {
                    var settings = new IsolatedStorageSettings();
                    string file = WindowsPhone.StandInFiles.InDataFolder(FileName);
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length == 3)
                            {
                                settings.m_values[Unescape(parts[0])] = Parse(parts[1], Unescape(parts[2]));
                            }
                        }
                    }
                    ms_application = settings;
                }
                return ms_application;
            }
        }

        public object this[string key]
        {
            get { return m_values[key]; }
            set { m_values[key] = value; }
        }

        public bool Remove(string key)
        {
            return m_values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            if (m_values.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>Writes the settings; strings, booleans, numbers and dates are kept.</summary>
        public void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null)
                {
                    continue;
                }
                string type = pair.Value.GetType().Name;
                // The phone's store serializes any data-contract type. This stub keeps only these
                // seven types and throws NotSupportedException for any other type. The exception
                // comes before the file is written, so one such value stops every key from being
                // saved.
                if (Array.IndexOf(new[] { "String", "Boolean", "Int32", "Int64", "Double", "Single", "DateTime" }, type) < 0)
                {
                    throw new NotSupportedException("The settings store keeps no " + pair.Value.GetType().FullName + " (key " + pair.Key + ").");
                }
                string text = pair.Value is DateTime
                    ? ((DateTime)pair.Value).ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                lines.Add(Escape(pair.Key) + "\t" + type + "\t" + Escape(text));
            }
            // Only Save writes the file. The phone's store also saves by itself when the
            // application closes, and this stub does not.
            File.WriteAllLines(WindowsPhone.StandInFiles.InDataFolder(FileName), lines);
        }

        private static object Parse(string type, string text)
        {
            switch (type)
            {
                case "Boolean":
                    return bool.Parse(text);
                case "Int32":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Int64":
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case "Double":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Single":
                    return float.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    return text;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}

// Stand-in for the Flurry analytics SDK for Windows Phone 8 (FlurryWP8SDK): keeps the session and the
// events it is given in the log "flurry_log.txt" under the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FlurryWP8SDK.Models;

namespace FlurryWP8SDK.Models
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}

namespace FlurryWP8SDK
{
    public static class Api
    {
        public const string LogFile = "flurry_log.txt";
        private static readonly HashSet<string> ms_timedEvents = new HashSet<string>();

        /// <summary>
        /// The apiKey is written to the log without any check. Unlike the SDK, this opens no
        /// session with Flurry's servers, and nothing is sent.
        /// </summary>
        public static void StartSession(string apiKey)
        {
            Write("StartSession " + apiKey);
        }

        public static void SetVersion(string version)
        {
            Write("SetVersion " + version);
        }

        public static void LogEvent(string eventName, bool timed)
        {
            LogEvent(eventName, null, timed);
        }

        public static void LogEvent(string eventName, List<Parameter> parameters, bool timed)
        {
            if (timed)
            {
                lock (ms_timedEvents)
                {
                    ms_timedEvents.Add(eventName);
                }
            }
            Write("LogEvent " + eventName + (timed ? " (timed)" : "") + Format(parameters));
        }

        public static void EndTimedEvent(string eventName)
        {
            EndTimedEvent(eventName, null);
        }

        /// <summary>Ends a timed event; one that was not started timed is ignored, as Flurry does.</summary>
        public static void EndTimedEvent(string eventName, List<Parameter> parameters)
        {
            lock (ms_timedEvents)
            {
                if (!ms_timedEvents.Remove(eventName))
                {
                    return;
                }
            }
            Write("EndTimedEvent " + eventName + Format(parameters));
        }

        private static string Format(List<Parameter> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return "";
            }
            return " " + string.Join(", ", parameters.Select(p => p.Name + "=" + p.Value));
        }

        private static void Write(string entry)
        {
            string line = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) + "\t" + entry.Replace("\r", " ").Replace("\n", " ");
            WindowsPhone.StandInFiles.AppendLine(LogFile, line);
        }
    }
}

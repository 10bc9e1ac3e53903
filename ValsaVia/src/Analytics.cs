/*
 * Connects the JALVANEXAnalytics hooks to the Flurry API. Constructing an instance assigns its
 * session-start, event-log and event-end methods to those hooks, so calls made through them reach
 * Flurry. Event data arrives as an untyped object: when it is a string-to-string dictionary, each
 * pair becomes a Flurry Parameter; otherwise the event is sent without parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FlurryWP8SDK;
using FlurryWP8SDK.Models;

namespace ValsaVia
{
    internal sealed class Analytics
    {
        /// <summary>
        /// Assigning the hooks replaces any delegates they already held, so the most recently
        /// constructed instance receives every later call.
        /// </summary>
        public Analytics()
        {
            JALVANEXAnalytics._metroStartSession = SetupFlurry;
            JALVANEXAnalytics._metroLogEvent = LogEvent;
            JALVANEXAnalytics._metroEndEvent = LogEventEnd;
        }

        public static string GetVersion()
        {
            // Reads the assembly's file version attribute; if the assembly has none, the fallback
            // string below is returned.
            var attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true).FirstOrDefault() as AssemblyFileVersionAttribute;
            if (attribute != null)
            {
                return attribute.Version;
            }
            return "INVALID";
        }

        /// <summary>
        /// The session is started before the version is set, and the version comes from GetVersion.
        /// </summary>
        public void SetupFlurry(string id)
        {
            Api.StartSession(id);
            Api.SetVersion(GetVersion());
        }


        /// <summary>
        /// Returns null for null input and an empty list for an empty dictionary; the parameters
        /// keep the dictionary's enumeration order.
        /// </summary>
        List<Parameter> DictionaryToFlurry(Dictionary<string, string> data)
        {
            if (data == null)
                return null;
            var res = new List<Parameter>();
            foreach (var kvp in data)
            {
                res.Add(new Parameter(kvp.Key, kvp.Value));
            }
            return res;
        }

        // Timed events must be closed by calling EndTimedEvent with the same event name as LogEvent was called with.
        private void LogEvent(string name, object dataobj, bool isTimed)
        {
            // Any object that is not a Dictionary<string, string>, including null, becomes null
            // here and takes the overload without parameters.
            var data = dataobj as Dictionary<string, string>;
            if (data == null)
            {
                Api.LogEvent(name, isTimed);
            }
            else
            {
                Api.LogEvent(name, DictionaryToFlurry(data), isTimed);
            }
        }

        private void LogEventEnd(string name, object dataobj)
        {
            var data = dataobj as Dictionary<string, string>;
            if (data == null)
            {
                Api.EndTimedEvent(name);
            }
            else
            {
                Api.EndTimedEvent(name, DictionaryToFlurry(data));
            }
        }
    }
}

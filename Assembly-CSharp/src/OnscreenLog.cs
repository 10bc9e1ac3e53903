/*
 * Collects debug lines and keyed values in static storage and echoes each one to the Unity log,
 * but only while m_bEnableLog is set.
 */
using System.Collections.Generic;

/// <summary>
/// The debug overlay: while enabled, log lines and named values are shown.
/// </summary>
public static class OnscreenLog
{
    public static bool m_bEnableLog = false;

    private static readonly Dictionary<string, string> ms_data = new Dictionary<string, string>();
    private static readonly List<string> ms_lines = new List<string>();

    public static void Log(string line)
    {
        if (m_bEnableLog)
        {
            ms_lines.Add(line);
            UnityEngine.Debug.Log("[Onscreen] " + line);
        }
    }

    public static void LogData(string key, string value)
    {
        if (m_bEnableLog)
        {
            // A key logged again replaces its earlier value.
            ms_data[key] = value;
            UnityEngine.Debug.Log("[Onscreen] " + key + ": " + value);
        }
    }

    public static void Clear()
    {
        // Clear empties both stores whatever the flag is set to.
        ms_data.Clear();
        ms_lines.Clear();
    }
}

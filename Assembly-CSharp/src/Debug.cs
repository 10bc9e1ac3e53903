using System.Collections.Generic;

/// <summary>
/// The project's logging wrapper. It sits in the global namespace so it is found before
/// UnityEngine.Debug; messages sent on a channel are shown only while that channel is enabled.
/// </summary>
public static class Debug
{
    public static bool isDebugBuild = UnityEngine.Debug.isDebugBuild;

    private static readonly HashSet<string> ms_enabledChannels = new HashSet<string>();

    public static void EnableChannel(string channel, bool enable)
    {
        if (enable)
        {
            ms_enabledChannels.Add(channel);
        }
        else
        {
            ms_enabledChannels.Remove(channel);
        }
    }

    public static bool IsChannelEnabled(string channel)
    {
        return ms_enabledChannels.Contains(channel);
    }

    public static void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void Log(object message, string channel)
    {
        if (IsChannelEnabled(channel))
        {
            UnityEngine.Debug.Log("[" + channel + "] " + message);
        }
    }

    public static void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void LogWarning(object message, string channel)
    {
        if (IsChannelEnabled(channel))
        {
            UnityEngine.Debug.LogWarning("[" + channel + "] " + message);
        }
    }

    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }
}

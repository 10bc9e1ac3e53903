using System.Collections.Generic;

/// <summary>
/// Reads a line of the form key|value|key|value into its keys and values.
/// </summary>
public static class SimpleLineKVPParser
{
    public static void ParseKVPKeysValues(string text, out string[] keys, out string[] values)
    {
        string[] parts = text.Trim().Split('|');
        List<string> keyList = new List<string>();
        List<string> valueList = new List<string>();
        for (int i = 0; i + 1 < parts.Length; i += 2)
        {
            keyList.Add(parts[i].Trim());
            valueList.Add(parts[i + 1].Trim());
        }
        keys = keyList.ToArray();
        values = valueList.ToArray();
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lookups that answer default (or "" for strings) instead of throwing when the dictionary is null
/// or the key is missing.
/// </summary>
public static class DictionarySafeExtensions
{
    public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        if (dict != null && key != null && dict.TryGetValue(key, out value))
        {
            return value;
        }
        return default(TValue);
    }

    public static string SafeGetString<TValue>(this Dictionary<string, TValue> dict, string key)
    {
        object value = SafeGet(dict, key);
        return value == null ? "" : value.ToString();
    }

    /// <summary>Follows a path such as "from/id" through nested dictionaries.</summary>
    public static string SafeGetStringAtPath(this Dictionary<string, object> dict, string path)
    {
        string[] keys = path.Split('/');
        for (int i = 0; i < keys.Length - 1; i++)
        {
            dict = SafeGet(dict, keys[i]) as Dictionary<string, object>;
        }
        return SafeGetString(dict, keys[keys.Length - 1]);
    }

    /// <summary>A printable dump for logs, nested dictionaries and lists included.</summary>
    public static string ElementsToString(this IDictionary dict)
    {
        if (dict == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder("{");
        foreach (DictionaryEntry entry in dict)
        {
            sb.Append(sb.Length > 1 ? ", " : "").Append(entry.Key).Append(": ").Append(ValueToString(entry.Value));
        }
        return sb.Append("}").ToString();
    }

    private static string ValueToString(object value)
    {
        if (value is IDictionary)
        {
            return ElementsToString((IDictionary)value);
        }
        if (value is IList)
        {
            List<string> items = new List<string>();
            foreach (object item in (IList)value)
            {
                items.Add(ValueToString(item));
            }
            return "[" + string.Join(", ", items) + "]";
        }
        return value == null ? "null" : value.ToString();
    }
}

/*
 * Parses JSON text with System.Text.Json into nested dictionaries, lists and primitive values by
 * walking the parsed document recursively. Serialize turns objects back into JSON with
 * JsonSerializer.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace JALVANEX_MiniJSON
{
    /// <summary>
    /// JSON to and from plain objects: an object becomes a Dictionary&lt;string, object&gt;, an array a
    /// List&lt;object&gt;, a whole number a long, another number a double.
    /// </summary>
    public static class Json
    {
        /// <summary>Returns null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                // The document is disposed on leaving this block, which is why ToObject copies
                // every value out into plain objects first.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                // Malformed text yields null rather than an exception, so callers cannot tell it
                // apart from the JSON literal null, which also returns null.
                return null;
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        // A repeated property name keeps its last value, because the indexer
                        // overwrites the earlier one.
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    // Numbers that fit a long stay exact, so "42" gives 42L. A value such as
                    // "1.5", or one too large for a long, becomes a double.
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }
    }
}

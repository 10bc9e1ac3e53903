// Stand-ins for the Prime31 Facebook plug-in pieces the scripts use. On the phone the sign-in goes
// through the app's own plug-in, so nothing raises FacebookManager's events here.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public class Facebook
    {
        public static readonly Facebook instance = new Facebook();

        public string accessToken;
        public string appAccessToken;
    }
}

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action<string> loginFailedEvent;
    public static event Action reauthorizationSucceededEvent;
    public static event Action<string> reauthorizationFailedEvent;
    public static event Action<string> dialogCompletedWithUrlEvent;
    public static event Action<string> dialogFailedEvent;
}

namespace P31RestKit
{
    public static class P31WP8HackedExtensions
    {
        /// <summary>A JSON object as a dictionary (nested objects, lists, strings and numbers); null when it is not one.</summary>
        public static Dictionary<string, object> dictionaryFromJson(string json)
        {
            try
            {
                using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement) as Dictionary<string, object>;
                }
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        private static object ToObject(System.Text.Json.JsonElement e)
        {
            switch (e.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (System.Text.Json.JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case System.Text.Json.JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (System.Text.Json.JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case System.Text.Json.JsonValueKind.String:
                    return e.GetString();
                case System.Text.Json.JsonValueKind.Number:
                    return e.GetDouble();
                case System.Text.Json.JsonValueKind.True:
                    return true;
                case System.Text.Json.JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}

// Stand-in for the Facebook C# SDK's client: builds the OAuth login and logout addresses from their
// parameters and parses an OAuth callback address (token in the fragment, error in the query).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WindowsPhone;

namespace Facebook
{
    /// <summary>
    /// The SDK's FacebookClient also calls the Graph API (Get, Post, Delete and their async forms);
    /// this stub only builds the OAuth addresses and parses the callback.
    /// </summary>
    public class FacebookClient
    {
        public virtual Uri GetLoginUrl(object parameters)
        {
            var values = new Dictionary<string, object>();
            values["redirect_uri"] = "https://www.facebook.com/connect/login_success.html";
            values["display"] = "page";
            foreach (KeyValuePair<string, object> pair in ToDictionary(parameters))
            {
                values[pair.Key] = pair.Value;
            }
            object value;
            if (!values.TryGetValue("client_id", out value) || string.IsNullOrEmpty(Convert.ToString(value, CultureInfo.InvariantCulture)))
            {
                throw new ArgumentException("client_id required.");
            }
            if (string.IsNullOrEmpty(Convert.ToString(values["redirect_uri"], CultureInfo.InvariantCulture)))
            {
                throw new ArgumentException("redirect_uri required.");
            }
            string display = values["display"] as string;
            bool mobile = display == "touch" || display == "wap";
            return new Uri((mobile ? "https://m.facebook.com/dialog/oauth" : "https://www.facebook.com/dialog/oauth") + ToQuery(values));
        }

        public virtual Uri GetLogoutUrl(object parameters)
        {
            return new Uri("https://www.facebook.com/logout.php" + ToQuery(ToDictionary(parameters)));
        }

        public virtual bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult facebookOAuthResult)
        {
            facebookOAuthResult = null;
            if (url == null || !url.IsAbsoluteUri)
            {
                return false;
            }
            Dictionary<string, string> fragment = UrlQuery.Parse(url.Fragment);
            Dictionary<string, string> query = UrlQuery.Parse(url.Query);
            bool found = fragment.ContainsKey("access_token")
                || query.ContainsKey("code")
                || (query.ContainsKey("error") && query.ContainsKey("error_description"));
            if (!found)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> pair in query)
            {
                fragment[pair.Key] = pair.Value;
            }
            facebookOAuthResult = new FacebookOAuthResult(fragment);
            return true;
        }

        private static Dictionary<string, object> ToDictionary(object parameters)
        {
            var result = new Dictionary<string, object>();
            if (parameters == null)
            {
                return result;
            }
            var dictionary = parameters as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    result[entry.Key.ToString()] = entry.Value;
                }
                return result;
            }
            foreach (var property in parameters.GetType().GetProperties())
            {
                result[property.Name] = property.GetValue(parameters);
            }
            return result;
        }

        private static string ToQuery(Dictionary<string, object> values)
        {
            string[] pairs = values.Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)))
                .ToArray();
            return pairs.Length == 0 ? "" : "?" + string.Join("&", pairs);
        }
    }

    /// <summary>
    /// The SDK's FacebookOAuthResult also gives Code, State, ErrorDescription and ErrorReason. This
    /// stub keeps only the token, its expiry and the error, so a callback accepted for its "code"
    /// query value yields no readable code.
    /// </summary>
    public class FacebookOAuthResult
    {
        internal FacebookOAuthResult(Dictionary<string, string> parameters)
        {
            string value;
            AccessToken = parameters.TryGetValue("access_token", out value) ? value : null;
            Error = parameters.TryGetValue("error", out value) ? value : null;
            long seconds;
            if (parameters.TryGetValue("expires_in", out value) && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) && seconds > 0)
            {
                Expires = DateTime.UtcNow.AddSeconds(seconds);
            }
            else
            {
                Expires = DateTime.MaxValue;
            }
        }

        public string AccessToken { get; private set; }

        public DateTime Expires { get; private set; }

        public string Error { get; private set; }

        public bool IsSuccess
        {
            get { return string.IsNullOrEmpty(Error); }
        }
    }
}

// Stand-in for Facebook's own web sign-in, logout and requests dialog pages, which the phone's WebBrowser is
// sent to: signs in the test user named in facebook_user.txt, or declines, as the typed answers say; the
// requests dialog sends the signed-in user's app request to the friends named (or, when it names none, to
// all their friends) and keeps it for them (see FacebookGraph), or is cancelled. Without a network no page
// loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WindowsPhone.Web
{
    public static class FacebookSignInPage
    {
        /// <summary>Seconds a token lasts, as Facebook gives for a long-lived user token.</summary>
        private const int TokenLifetime = 5184000;
        internal const string SessionsFile = "facebook_sessions.txt";

        /// <summary>
        /// Host and test hook: the user's answers on the sign-in page and the dialogs, used in order; true
        /// signs in or sends, false declines or cancels. When empty the user signs in and sends.
        /// </summary>
        public static readonly Queue<bool> Answers = new Queue<bool>();

        /// <summary>What the page does with a browser that loaded the address: the address it sends it on to, or null.</summary>
        internal static Uri Visit(Uri uri)
        {
            string host = uri.Host.ToLowerInvariant();
            if ((host != "www.facebook.com" && host != "m.facebook.com" && host != "facebook.com")
                || !Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable)
            {
                return null;
            }
            Dictionary<string, string> query = UrlQuery.Parse(uri.Query);
            string path = uri.AbsolutePath.TrimEnd('/');
            if (path.EndsWith("/dialog/oauth", StringComparison.OrdinalIgnoreCase))
            {
                return SignIn(query);
            }
            if (path.Equals("/logout.php", StringComparison.OrdinalIgnoreCase))
            {
                return SignOut(query);
            }
            if (path.EndsWith("/dialog/apprequests", StringComparison.OrdinalIgnoreCase))
            {
                return RequestsDialog(query);
            }
            return null;
        }

        /// <summary>
        /// The requests dialog of the user whom the browser is signed in as (the newest open session): the
        /// request goes to the friends in "to", or to all their friends, and the dialog goes on to the
        /// redirect address with the request's id and recipients, or with an error when no one is signed
        /// in or the user cancels.
        /// </summary>
        private static Uri RequestsDialog(Dictionary<string, string> query)
        {
            Uri redirect;
            if (!Uri.TryCreate(Get(query, "redirect_uri"), UriKind.Absolute, out redirect))
            {
                Console.WriteLine("[Facebook] Error: the dialog's address lacks a valid redirect_uri.");
                return null;
            }
            string[] session = FacebookGraph.Sessions().LastOrDefault();
            string[] to = Get(query, "to").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (to.Length == 0 && session != null)
            {
                to = FacebookGraph.Friends().Keys.ToArray();
            }
            bool sent;
            lock (Answers)
            {
                sent = session != null && to.Length > 0 && (Answers.Count == 0 || Answers.Dequeue());
            }
            string start = redirect.GetLeftPart(UriPartial.Query) + (redirect.Query.Length > 0 ? "&" : "?");
            if (!sent)
            {
                Console.WriteLine("[Facebook] The requests dialog is closed: " + (session == null ? "no one is signed in." : to.Length == 0 ? "no friend to send to." : "the user cancelled."));
                return new Uri(start + "error_code=4201&error_message=User+canceled+the+Dialog+flow");
            }
            string id = FacebookGraph.SendRequest(session[1], session[2], to, Get(query, "data"), Get(query, "message"));
            Dictionary<string, string> friends = FacebookGraph.Friends();
            Console.WriteLine("[Facebook] " + session[2] + " sends \"" + Get(query, "message") + "\" (" + Get(query, "data") + ") to "
                + string.Join(", ", to.Select(f => friends.ContainsKey(f) ? friends[f] : f)) + ".");
            return new Uri(start + "request=" + id + string.Concat(to.Select((f, i) => "&to%5B" + i + "%5D=" + f)));
        }

        private static Uri SignIn(Dictionary<string, string> query)
        {
            string appId = Get(query, "client_id");
            string redirect = Get(query, "redirect_uri");
            Uri redirectUri;
            if (appId.Length == 0 || !Uri.TryCreate(redirect, UriKind.Absolute, out redirectUri))
            {
                Console.WriteLine("[Facebook] Error: the sign-in address lacks a valid client_id or redirect_uri.");
                return null;
            }
            string userId = FacebookGraph.User("id");
            string userName = FacebookGraph.User("name");
            string scope = Get(query, "scope");
            Console.WriteLine("[Facebook] App " + appId + " asks " + userName + " (" + userId + ") to sign in" + (scope.Length > 0 ? ", with permissions: " + scope : "") + ".");

            bool accepted;
            lock (Answers)
            {
                accepted = Answers.Count == 0 || Answers.Dequeue();
            }
            string state = query.ContainsKey("state") ? "&state=" + Uri.EscapeDataString(query["state"]) : "";
            string baseAddress = redirectUri.GetLeftPart(UriPartial.Query);
            if (!accepted)
            {
                Console.WriteLine("[Facebook] " + userName + " declined.");
                return new Uri(baseAddress + (redirectUri.Query.Length > 0 ? "&" : "?")
                    + "error_reason=user_denied&error=access_denied&error_description=Permissions+error." + state);
            }

            string token = "EAAStandIn" + Guid.NewGuid().ToString("N");
            DateTime expires = DateTime.UtcNow.AddSeconds(TokenLifetime);
            StandInFiles.AppendLine(SessionsFile, string.Join("\t", token, userId, userName, appId, scope, expires.ToString("o", CultureInfo.InvariantCulture)));
            Console.WriteLine("[Facebook] " + userName + " signed in.");
            return new Uri(baseAddress + "#access_token=" + Uri.EscapeDataString(token) + "&expires_in=" + TokenLifetime + state);
        }

        private static Uri SignOut(Dictionary<string, string> query)
        {
            string token = Get(query, "access_token");
            string file = StandInFiles.InDataFolder(SessionsFile);
            if (token.Length > 0 && File.Exists(file))
            {
                lock (typeof(StandInFiles))
                {
                    File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.StartsWith(token + "\t")).ToArray());
                }
            }
            Console.WriteLine("[Facebook] Signed out.");
            Uri next;
            return Uri.TryCreate(Get(query, "next"), UriKind.Absolute, out next) ? next : null;
        }

        private static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) && value != null ? value : "";
        }
    }
}

namespace WindowsPhone
{
    internal static class UrlQuery
    {
        /// <summary>The pairs of a query string or fragment ("?a=1&amp;b=2", "#a=1"), form-decoded.</summary>
        public static Dictionary<string, string> Parse(string query)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
            {
                return result;
            }
            if (query[0] == '?' || query[0] == '#')
            {
                query = query.Substring(1);
            }
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                result[Decode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
            return result;
        }

        public static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}

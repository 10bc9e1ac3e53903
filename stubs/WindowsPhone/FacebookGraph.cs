// Stand-in for Facebook's Graph API (graph.facebook.com), answered on this machine: a request that carries
// a token the sign-in page gave is answered for that token's user, from facebook_user.txt (the test user,
// their friends and the requests waiting for them) and from what was sent since: app requests (from the
// dialogs) are kept in facebook_requests.txt and wall posts in facebook_feed.txt in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Phone.Net.NetworkInformation;

namespace WindowsPhone.Web
{
    public static class FacebookGraph
    {
        private const string RequestsFile = "facebook_requests.txt";
        private const string FeedFile = "facebook_feed.txt";

        /// <summary>The side of a user's picture, in pixels, as Facebook's small square picture.</summary>
        private const int PictureSize = 50;

        /// <summary>Answers a request to the Graph's address: its status code and the JSON (or picture) it sends back.</summary>
        public static int Answer(string method, Uri address, byte[] body, out byte[] answer)
        {
            answer = null;
            if (!DeviceNetworkInformation.IsNetworkAvailable)
            {
                return 0;
            }
            Dictionary<string, string> args = UrlQuery.Parse(address.Query);
            if (body != null)
            {
                foreach (KeyValuePair<string, string> pair in UrlQuery.Parse(Encoding.UTF8.GetString(body)))
                {
                    args[pair.Key] = pair.Value;
                }
            }
            string verb = Get(args, "method").Length > 0 ? Get(args, "method").ToUpperInvariant() : method;
            string[] path = Uri.UnescapeDataString(address.AbsolutePath).Trim('/').Split('/');
            object json;
            int status;
            if (path.Length == 2 && path[1] == "picture" && verb == "GET")
            {
                if (Users().ContainsKey(path[0]))
                {
                    answer = Picture();
                    return 200;
                }
                status = Error(404, "Unsupported get request: no user " + path[0], 100, out json);
            }
            else
            {
                status = Route(verb, path, args, out json);
            }
            answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(json));
            return status;
        }

        private static int Route(string verb, string[] path, Dictionary<string, string> args, out object json)
        {
            string[] session = Session(Get(args, "access_token"));
            if (session == null)
            {
                return Error(400, "Invalid OAuth access token.", 190, out json);
            }
            string me = session[1];
            string route = verb + " " + string.Join("/", path);
            if (route == "GET me")
            {
                Dictionary<string, object> user = new Dictionary<string, object> { { "id", me }, { "name", session[2] } };
                if (Get(args, "fields").Contains("apprequests"))
                {
                    user["apprequests"] = new Dictionary<string, object> { { "data", WaitingFor(me) } };
                }
                json = user;
                return 200;
            }
            if (route == "GET me/friends")
            {
                json = Data(Friends().Select(f => (object)new Dictionary<string, object> { { "name", f.Value }, { "id", f.Key } }));
                return 200;
            }
            if (route == "GET me/apprequests")
            {
                json = Data(WaitingFor(me));
                return 200;
            }
            if (route == "POST me/feed")
            {
                if (!session[4].Split(',').Contains("publish_actions"))
                {
                    return Error(403, "(#200) The user hasn't authorized the application to perform this action", 200, out json);
                }
                string[] post = { me, session[2], Get(args, "name"), Get(args, "message"), Get(args, "link"), Get(args, "picture"), Get(args, "caption") };
                int number;
                lock (typeof(StandInFiles))
                {
                    number = Lines(FeedFile).Count + 1;
                    StandInFiles.AppendLine(FeedFile, string.Join("\t", post.Select(Clean)));
                }
                Console.WriteLine("[Facebook] " + session[2] + " posts on their wall: " + post[2] + ": " + post[3]);
                json = new Dictionary<string, object> { { "id", me + "_" + number } };
                return 200;
            }
            if (verb == "DELETE" && path.Length == 1 && Delete(path[0], me))
            {
                json = new Dictionary<string, object> { { "success", true } };
                return 200;
            }
            return Error(404, "Unknown path components: /" + string.Join("/", path), 2500, out json);
        }

        /// <summary>
        /// Sends an app request from the user to each recipient, as the requests dialog does, and gives
        /// the request's id.
        /// </summary>
        internal static string SendRequest(string fromId, string fromName, IEnumerable<string> to, string data, string message)
        {
            lock (typeof(StandInFiles))
            {
                int id = Requests().Select(r => int.Parse(r[0], CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
                foreach (string recipient in to)
                {
                    StandInFiles.AppendLine(RequestsFile, string.Join("\t", new[] { id.ToString(CultureInfo.InvariantCulture), fromId, fromName, recipient, data, message }.Select(Clean)));
                }
                return id.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The test user's friends, by id: the [friends] lines of facebook_user.txt (id;name).</summary>
        internal static Dictionary<string, string> Friends()
        {
            Dictionary<string, string> friends = new Dictionary<string, string>();
            foreach (string line in Section("friends"))
            {
                string[] parts = line.Split(';');
                friends[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : parts[0].Trim();
            }
            return friends;
        }

        /// <summary>The session of the token (token, user id, name, app id, permissions, expiry), or null when none is open.</summary>
        internal static string[] Session(string token)
        {
            return Sessions().LastOrDefault(s => s[0] == token);
        }

        /// <summary>The sessions the sign-in page opened and that have not expired, oldest first.</summary>
        internal static IEnumerable<string[]> Sessions()
        {
            return Lines(FacebookSignInPage.SessionsFile).Select(l => l.Split('\t'))
                .Where(s => s.Length >= 6 && DateTime.Parse(s[5], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) > DateTime.UtcNow);
        }

        private static List<object> WaitingFor(string me)
        {
            return Requests().Where(r => r[3] == me && r.Length == 6).Select(r => (object)new Dictionary<string, object>
            {
                { "id", r[0] + "_" + r[3] },
                { "from", new Dictionary<string, object> { { "id", r[1] }, { "name", r[2] } } },
                { "data", r[4] },
                { "message", r[5] },
            }).ToList();
        }

        /// <summary>Deletes a request sent to the user, by its full id (request id_recipient id); it stays in the file, marked deleted.</summary>
        private static bool Delete(string fullId, string me)
        {
            lock (typeof(StandInFiles))
            {
                List<string[]> requests = Requests();
                string[] request = requests.FirstOrDefault(r => r[0] + "_" + r[3] == fullId && r[3] == me && r.Length == 6);
                if (request != null)
                {
                    File.WriteAllLines(StandInFiles.InDataFolder(RequestsFile), requests.Select(r => string.Join("\t", r) + (r == request ? "\tdeleted" : "")));
                }
                return request != null;
            }
        }

        /// <summary>
        /// The app requests sent so far (id, from id, from name, to id, data, message, and "deleted" once
        /// deleted); on first use the file starts from the [requests] lines of facebook_user.txt (sender
        /// id;data), sent to the test user.
        /// </summary>
        private static List<string[]> Requests()
        {
            lock (typeof(StandInFiles))
            {
                if (!File.Exists(StandInFiles.InDataFolder(RequestsFile)))
                {
                    Dictionary<string, string> users = Users();
                    string me = User("id");
                    int id = 0;
                    File.WriteAllLines(StandInFiles.InDataFolder(RequestsFile), Section("requests").Select(line =>
                    {
                        string[] parts = line.Split(';');
                        string from = parts[0].Trim();
                        string data = parts.Length > 1 ? parts[1].Trim() : "";
                        return string.Join("\t", (++id).ToString(CultureInfo.InvariantCulture), from, users.ContainsKey(from) ? users[from] : from, me, data, "");
                    }));
                }
                return Lines(RequestsFile).Select(l => l.Split('\t')).Where(r => r.Length >= 6).ToList();
            }
        }

        /// <summary>The test user and their friends, by id.</summary>
        private static Dictionary<string, string> Users()
        {
            Dictionary<string, string> users = Friends();
            users[User("id")] = User("name");
            return users;
        }

        /// <summary>A key=value line of facebook_user.txt, before its sections.</summary>
        internal static string User(string key)
        {
            foreach (string line in StandInFiles.SettingsLines("facebook_user.txt").TakeWhile(l => !l.StartsWith("[")))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim() == key)
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }

        private static IEnumerable<string> Section(string name)
        {
            return StandInFiles.SettingsLines("facebook_user.txt").SkipWhile(l => l != "[" + name + "]").Skip(1).TakeWhile(l => !l.StartsWith("["));
        }

        private static List<string> Lines(string file)
        {
            string path = StandInFiles.InDataFolder(file);
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        private static string Clean(string value)
        {
            return (value ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        private static Dictionary<string, object> Data(IEnumerable<object> items)
        {
            return new Dictionary<string, object> { { "data", items.ToList() } };
        }

        private static int Error(int status, string message, int code, out object json)
        {
            json = new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", code } } }
            };
            return status;
        }

        private static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) && value != null ? value : "";
        }

        /// <summary>A blank square picture: the start of a PNG file, its signature and its header's size, all that the engine reads of it.</summary>
        private static byte[] Picture()
        {
            return new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, PictureSize, 0, 0, 0, PictureSize };
        }
    }
}

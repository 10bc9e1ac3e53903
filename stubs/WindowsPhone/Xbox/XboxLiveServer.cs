// Stand-in for the Xbox Live servers behind the SDK: the title and test gamer from xboxlive.txt, who is signed in, and the data kept under data/xboxlive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xbox;
using Microsoft.Xbox.Marketplace;
using Windows.Foundation;

namespace WindowsPhone.Xbox
{
    /// <summary>How a sign-in ends: the gamer accepts, the sign-in is cancelled, or it fails with an HRESULT.</summary>
    public sealed class SignInAnswer
    {
        public static readonly SignInAnswer Accept = new SignInAnswer(AsyncStatus.Completed, 0);

        public static readonly SignInAnswer Cancel = new SignInAnswer(AsyncStatus.Canceled, 0);

        private SignInAnswer(AsyncStatus outcome, int hresult)
        {
            Outcome = outcome;
            HResult = hresult;
        }

        /// <summary>The sign-in fails with this error code, a failure HRESULT (below zero), e.g. unchecked((int)0x82BC0012).</summary>
        public static SignInAnswer Fail(int hresult)
        {
            if (hresult >= 0)
            {
                throw new ArgumentException("A failure HRESULT is below zero: " + hresult);
            }
            return new SignInAnswer(AsyncStatus.Error, hresult);
        }

        internal AsyncStatus Outcome { get; private set; }

        internal int HResult { get; private set; }
    }

    public static class XboxLiveServer
    {
        /// <summary>HRESULT_FROM_WIN32(ERROR_NOT_LOGGED_ON): the call needs a signed-in gamer.</summary>
        internal const int NotSignedIn = unchecked((int)0x800704DD);

        private const string SettingsName = "xboxlive.txt";
        private static readonly object ms_lock = new object();
        private static readonly Dictionary<ulong, List<Achievement>> ms_achievementCache = new Dictionary<ulong, List<Achievement>>();
        private static UserIdentity ms_signedIn;

        /// <summary>
        /// Host and test hook: how the next sign-ins end, used in order. When empty the gamer named in
        /// xboxlive.txt signs in.
        /// </summary>
        public static readonly Queue<SignInAnswer> SignInAnswers = new Queue<SignInAnswer>();

        /// <summary>
        /// Host and test hook: the service signs the gamer out by itself (as when they sign in on another
        /// device) and raises ServiceClient.SignedOut; a failure HRESULT is passed as the event's error.
        /// </summary>
        public static void SignOutUser(int hresult)
        {
            UserIdentity gone = SignOut();
            Console.WriteLine("[Xbox] The service signed " + gone.Gamertag + " out" + (hresult == 0 ? "." : string.Format(CultureInfo.InvariantCulture, " (error 0x{0:X8}).", hresult)));
            XboxLIVEService.ServiceClient.RaiseSignedOut(hresult == 0 ? null : new COMException("The service signed the user out.", hresult));
        }

        /// <summary>Test hook, for tests only: nobody signed in, no cached data, no queued answers. Raises no event.</summary>
        public static void ResetForTest()
        {
            lock (ms_lock)
            {
                ms_signedIn = null;
                ms_achievementCache.Clear();
            }
            lock (SignInAnswers)
            {
                SignInAnswers.Clear();
            }
        }

        /// <summary>Held around a read and rewrite of a data file, so that the two make one step.</summary>
        internal static object Sync
        {
            get { return ms_lock; }
        }

        internal static UserIdentity SignedIn
        {
            get
            {
                lock (ms_lock)
                {
                    return ms_signedIn;
                }
            }
        }

        internal static SignInAnswer NextSignInAnswer()
        {
            lock (SignInAnswers)
            {
                return SignInAnswers.Count == 0 ? SignInAnswer.Accept : SignInAnswers.Dequeue();
            }
        }

        /// <summary>Signs in the gamer named in the settings.</summary>
        internal static UserIdentity SignIn()
        {
            UserIdentity gamer = ReadSettings().Gamer;
            lock (ms_lock)
            {
                ms_signedIn = gamer;
            }
            Console.WriteLine("[Xbox] " + gamer.Gamertag + " signed in.");
            return gamer;
        }

        /// <summary>Signs the gamer out and forgets what was cached for them; the caller raises SignedOut.</summary>
        internal static UserIdentity SignOut()
        {
            lock (ms_lock)
            {
                UserIdentity gone = RequireSignedIn();
                ms_signedIn = null;
                ms_achievementCache.Clear();
                return gone;
            }
        }

        internal static UserIdentity RequireSignedIn()
        {
            UserIdentity user = SignedIn;
            if (user == null)
            {
                throw new COMException("No gamer is signed in to Xbox Live.", NotSignedIn);
            }
            return user;
        }

        /// <summary>The title's achievements with the gamer's earned state, from the cache once read.</summary>
        internal static List<Achievement> CachedAchievements(ulong xuid)
        {
            lock (ms_lock)
            {
                List<Achievement> achievements;
                if (!ms_achievementCache.TryGetValue(xuid, out achievements))
                {
                    achievements = ReadAchievements(xuid);
                    ms_achievementCache[xuid] = achievements;
                }
                return achievements;
            }
        }

        internal static void InvalidateAchievements()
        {
            lock (ms_lock)
            {
                ms_achievementCache.Clear();
            }
        }

        /// <summary>The title's achievements with the gamer's earned state, as kept in achievements.txt.</summary>
        internal static List<Achievement> ReadAchievements(ulong xuid)
        {
            HashSet<uint> earned = EarnedAchievementIds(xuid);
            return ReadSettings().Achievements.Select(d => new Achievement(d, earned.Contains(d.Id))).ToList();
        }

        internal static HashSet<uint> EarnedAchievementIds(ulong xuid)
        {
            string key = xuid.ToString(CultureInfo.InvariantCulture);
            return new HashSet<uint>(ReadRows("achievements.txt").Where(r => r[0] == key).Select(r => uint.Parse(r[1], CultureInfo.InvariantCulture)));
        }

        internal static XboxLiveSettings ReadSettings()
        {
            return XboxLiveSettings.Parse(StandInFiles.SettingsLines(SettingsName));
        }

        /// <summary>The rows of a tab-separated file under data/xboxlive; none if it does not exist.</summary>
        internal static List<string[]> ReadRows(string name)
        {
            string path = DataFile(name);
            lock (ms_lock)
            {
                if (!File.Exists(path))
                {
                    return new List<string[]>();
                }
                return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
            }
        }

        internal static void WriteRows(string name, IEnumerable<string[]> rows)
        {
            string path = DataFile(name);
            lock (ms_lock)
            {
                File.WriteAllLines(path, rows.Select(r => string.Join("\t", r)).ToArray());
            }
        }

        internal static void AppendRow(string name, params string[] fields)
        {
            string path = DataFile(name);
            lock (ms_lock)
            {
                File.AppendAllText(path, string.Join("\t", fields) + Environment.NewLine);
            }
        }

        /// <summary>A path under the data folder's xboxlive folder, its folder created.</summary>
        internal static string DataFile(string name)
        {
            string path = Path.Combine(StandInFiles.DataFolder, "xboxlive", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>An operation that ended as Canceled.</summary>
        internal static IAsyncOperation<TResult> Canceled<TResult>()
        {
            return new AsyncOperation<TResult>(Task.FromCanceled<TResult>(new CancellationToken(true)));
        }

        /// <summary>A page of a list: maxItems items from skipItems on.</summary>
        internal static List<T> Page<T>(IEnumerable<T> items, uint skipItems, uint maxItems)
        {
            return items.Skip((int)Math.Min(skipItems, int.MaxValue)).Take((int)Math.Min(maxItems, int.MaxValue)).ToList();
        }

        internal static string Text(ulong value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>An achievement of the title as xboxlive.txt defines it.</summary>
    internal sealed class AchievementDefinition
    {
        public uint Id;
        public int Gamerscore;
        public bool IsSecret;
        public string Name;
        public string Description;
        public string LockedDescription;
        public string PictureUrl;
    }

    /// <summary>
    /// xboxlive.txt: [title] and [gamer] hold key=value lines; [friends] (gamertag;xuid), [achievements]
    /// (id;gamerscore;secret or public;name;description;locked description;picture url) and [offers]
    /// (guid;type;category;price;name;sell text) hold one entry a line.
    /// </summary>
    internal sealed class XboxLiveSettings
    {
        public uint TitleId;
        public UserIdentity Gamer;
        public Dictionary<string, string> GamerValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<UserIdentity> Friends = new List<UserIdentity>();
        public List<AchievementDefinition> Achievements = new List<AchievementDefinition>();
        public List<Offer> Offers = new List<Offer>();

        public string GamerValue(string key)
        {
            string value;
            return GamerValues.TryGetValue(key, out value) ? value : "";
        }

        public static XboxLiveSettings Parse(IEnumerable<string> lines)
        {
            var settings = new XboxLiveSettings();
            var title = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = "";
            foreach (string line in lines)
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim().ToLowerInvariant();
                    continue;
                }
                switch (section)
                {
                    case "title":
                        AddValue(title, line);
                        break;
                    case "gamer":
                        AddValue(settings.GamerValues, line);
                        break;
                    case "friends":
                        string[] friend = Fields(line, 2, 2);
                        settings.Friends.Add(new UserIdentity(friend[0], ParseXuid(friend[1], line)));
                        break;
                    case "achievements":
                        settings.Achievements.Add(ParseAchievement(line));
                        break;
                    case "offers":
                        settings.Offers.Add(ParseOffer(line));
                        break;
                    default:
                        throw new FormatException("An xboxlive.txt line outside [title], [gamer], [friends], [achievements] or [offers]: " + line);
                }
            }

            string id;
            if (!title.TryGetValue("id", out id))
            {
                throw new FormatException("xboxlive.txt needs the title's id under [title].");
            }
            settings.TitleId = id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(id.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(id, CultureInfo.InvariantCulture);
            string gamertag = settings.GamerValue("gamertag");
            if (gamertag.Length == 0)
            {
                throw new FormatException("xboxlive.txt needs the gamer's gamertag under [gamer].");
            }
            settings.Gamer = new UserIdentity(gamertag, ParseXuid(settings.GamerValue("xuid"), "xuid=" + settings.GamerValue("xuid")));
            return settings;
        }

        private static void AddValue(Dictionary<string, string> values, string line)
        {
            int eq = line.IndexOf('=');
            if (eq <= 0)
            {
                throw new FormatException("An xboxlive.txt line needs key=value: " + line);
            }
            values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }

        /// <summary>The ';'-separated fields of a line, at least the required count; missing optional ones are "".</summary>
        private static string[] Fields(string line, int required, int count)
        {
            string[] parts = line.Split(new[] { ';' }, count);
            if (parts.Length < required)
            {
                throw new FormatException("An xboxlive.txt line needs at least " + required + " ';'-separated fields: " + line);
            }
            string[] fields = new string[count];
            for (int i = 0; i < count; i++)
            {
                fields[i] = i < parts.Length ? parts[i].Trim() : "";
            }
            return fields;
        }

        private static ulong ParseXuid(string text, string line)
        {
            ulong xuid;
            if (!ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out xuid) || xuid == 0 || xuid == ulong.MaxValue)
            {
                throw new FormatException("An xboxlive.txt XUID must be a number other than 0 and 18446744073709551615: " + line);
            }
            return xuid;
        }

        private static AchievementDefinition ParseAchievement(string line)
        {
            string[] f = Fields(line, 5, 7);
            if (f[2] != "secret" && f[2] != "public")
            {
                throw new FormatException("An xboxlive.txt achievement is secret or public: " + line);
            }
            return new AchievementDefinition
            {
                Id = uint.Parse(f[0], CultureInfo.InvariantCulture),
                Gamerscore = int.Parse(f[1], CultureInfo.InvariantCulture),
                IsSecret = f[2] == "secret",
                Name = f[3],
                Description = f[4],
                LockedDescription = f[5],
                PictureUrl = f[6]
            };
        }

        private static Offer ParseOffer(string line)
        {
            string[] f = Fields(line, 5, 6);
            return new Offer
            {
                OfferId = Guid.Parse(f[0]),
                OfferType = (ItemType)Enum.Parse(typeof(ItemType), f[1], true),
                ContentCategory = uint.Parse(f[2], CultureInfo.InvariantCulture),
                DisplayPrice = f[3],
                OfferName = f[4],
                SellText = f[5]
            };
        }
    }
}

/*
 * Owns the Player, and a singleton holds the current session. Initialize creates the singleton the
 * first time. Every call points the bridge's sign-in, sign-out, file dictionary and games-app
 * delegates at the instance, creates the Leaderboards and Marketplace helpers, and subscribes to
 * the service's SignedOut event. Sign-in, sign-out and launching the games app run on the UI
 * thread. File read and write results are passed back on the app thread. Other code checks
 * IsSignedIn and Storage before using the player.
 */
using Microsoft.Xbox;
using Microsoft.Xbox.Foundation;
using Microsoft.Xbox.Marketplace;
using ValsaVia;
using System;
using System.Runtime.InteropServices;

namespace XBLivePlugin
{
    public sealed class LivePlugin
    {
        /// <summary>
        /// Returns the singleton instance of this class.
        /// </summary>
        public static LivePlugin Instance { get; private set; }

        /// <summary>
        /// Returns the gamertag of the current player as a string. Returns "Not initialized" if no player has been created yet.
        /// </summary>
        public string GamerTag {
            // The gamertag is taken from the Player's ToString, not from a separate property.
            get {
                if (player != null)
                {
                    return player.ToString();
                }
                return "Not initialized";
            }
        }

        /// <summary>
        /// True if the player is signed in, false otherwise.
        /// </summary>
        public bool IsSignedIn {
            // It is false before the first SignIn, because no Player exists until then.
            get { return player != null && player.IsSignedIn; }
        }

        public Guid TitleGUID { get; private set; }
        internal Leaderboards leaderboards;
        internal Marketplace market;

        /// <summary>
        /// It returns null unless a player exists and is signed in, so callers must handle a
        /// missing storage object.
        /// </summary>
        internal TitleStorage Storage {
            get {
                if (player != null && player.IsSignedIn)
                {
                    return player.Storage;
                }
                return null;
            }
        }

        /// <summary>
        /// The handler goes on a static Player event, so it keeps firing for every later Player
        /// created by SignIn.
        /// </summary>
        public static void RegisterLoginHandler(XBLGenericDelegate handler)
        {
            Player.OnSignInEvent += handler;
        }

        /// <summary>
        /// This delegate stays null until a handler is registered; further registrations are
        /// combined into one multicast delegate.
        /// </summary>
        static OnAchievementUnlockedDel ms_OnAchievementUnlocked;
        public static void AddAchievementUnlockedDel(OnAchievementUnlockedDel del)
        {
            ms_OnAchievementUnlocked += del;
        }

        /// <summary>
        /// With no handlers registered, the call does nothing.
        /// </summary>
        public static void NotifyAchievementUnlocked(uint id, int score)
        {
            if (ms_OnAchievementUnlocked != null)
            {
                ms_OnAchievementUnlocked(id, score);
            }
        }

        Player player;

        /// <summary>
        /// The instance is created only once, but the remaining steps repeat on every call,
        /// replacing the bridge delegates and helpers.
        /// </summary>
        public static void Initialize(string inGUID)
        {
            if (LivePlugin.Instance == null)
            {
                LivePlugin.Instance = new LivePlugin();
            }

            // The bridge delegates are set from the wrapper's Invoke method, so when the bridge
            // calls them the work is passed to the UI thread.
            RRGXBoxLiveBridge._LiveSignin = WindowsPlugin.CreateRunOnUIThreadDelegate(LivePlugin.Instance.SignIn).Invoke;
            RRGXBoxLiveBridge._LiveSignout = WindowsPlugin.CreateRunOnUIThreadDelegate(LivePlugin.Instance.SignOut).Invoke;
            RRGXBoxLiveBridge._ReadFileDictionary = LivePlugin.Instance.ReadFileDictionaryFromUnity;
            RRGXBoxLiveBridge._WriteFileDictionary = LivePlugin.Instance.WriteFileDictionaryFromUnity;
            RRGXBoxLiveBridge._LaunchGamesApp = WindowsPlugin.CreateRunOnUIThreadDelegate(LivePlugin.Instance.LaunchGamesApp).Invoke;

            LivePlugin.Instance.leaderboards = new Leaderboards();
            LivePlugin.Instance.market = new Marketplace();
            XboxLIVEService.ServiceClient.SignedOut += LivePlugin.Instance.OnSignedOut;
        }
        /// <summary>
        /// A second sign-in while one is running or done is logged and refused. Otherwise a new
        /// Player replaces any signed-out one before it signs in.
        /// </summary>
        public void SignIn()
        {
            if (player != null)
            {
                if (player.IsSigningIn || player.IsSignedIn)
                {
                    Debug.LogError("Attempted to Sign into XBL twice?!");
                    return;
                }
            }

            player = new Player();
            player.SignIn();
        }

        public void SignOut()
        {
            if (player != null)
            {
                player.SignOut();
            }
        }

        /// <summary>
        /// Sign-out events from the service are forwarded to the current player and ignored when no
        /// player exists yet.
        /// </summary>
        public void OnSignedOut(object sender, SignedOutEventArgs e)
        {
            if (player != null)
            {
                player.OnSignedOut(sender, e);
            }
        }

        /// <summary>
        /// Wraps the caller's callback so the loaded dictionary is delivered on the app thread.
        /// </summary>
        void ReadFileDictionaryFromUnity(string fn, bool bGlobal, Action<object> onComplete)
        {
            Action<object> wrapper = (object result) => {
                WindowsPlugin.RunOnAppThread(() => {
                    onComplete(result);
                });
            };
            ReadFileDictionary(fn, bGlobal, wrapper);
        }

        /// <summary>
        /// Only non-global files are read, from XBLive storage; a global request gets null straight
        /// away without any read.
        /// </summary>
        void ReadFileDictionary(string fn, bool bGlobal, Action<object> onComplete)
        {
            if (!bGlobal)
            {
                ValsaVia.Serialization.Instance.ReadFileDictionary(fn, ValsaVia.eStorageClass.XBLive, (object dict) => {
                    if (onComplete != null)
                    {
                        onComplete(dict);
                    }
                });
            } else
            {
                onComplete(null);
            }
        }

        /// <summary>
        /// The string from the serializer is returned at once, while the numeric result arrives
        /// later on the app thread through the wrapper.
        /// </summary>
        string WriteFileDictionaryFromUnity(string fn, object inDictObj, Action<int> onComplete)
        {
            Action<int> wrapper = (int result) => {
                WindowsPlugin.RunOnAppThread(() => {
                    onComplete(result);
                });
            };
            return WriteFileDictionary(fn, inDictObj, wrapper);
        }

        string WriteFileDictionary(string fn, object inDictObj, Action<int> onComplete)
        {
            return ValsaVia.Serialization.Instance.WriteFileDictionary(fn, inDictObj, ValsaVia.eStorageClass.XBLive, (int res) => {
                if (onComplete != null)
                {
                    onComplete(res);
                }
            });
        }

        /// <summary>
        /// An async void method, so the bridge gets no completion or error from this call.
        /// </summary>
        async void LaunchGamesApp()
        {
            await XboxLIVEService.ShowGamesApplicationAsync(LaunchAction.Default);
        }
    }

    static class Util
    {
        /// <summary>
        /// Read from the service client on each access rather than stored.
        /// </summary>
        public static uint TitleId { get { return XboxLIVEService.ServiceClient.TitleId; } }
        public static string XBOX_LIVE_DONT_ASK_SETTING_NAME = "XBOX_LIVE_DONT_ASK_SETTING_NAME";
    }
}

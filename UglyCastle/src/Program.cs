/*
 * Runs the phone app in a console. Start builds the app, navigates to the game's page and steps
 * two frames; Main then reads one command per line and hands each to Run. Each command raises a
 * page, frame or service event, or drives input, and most are followed by one Step. A Step pumps
 * the UI dispatcher and advances the Unity player by one frame. Ended and Application.isQuitting
 * decide when the loop stops, after which Close raises the closing event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using UnityEngine;
using Application = UnityEngine.Application;

namespace UglyCastle
{
    /// <summary>
    /// Does the phone's part: starts the app, navigates to its page, raises the page's events, and
    /// then pumps the UI dispatcher and the Unity player frame by frame while it reads typed
    /// commands (the touch screen and the OS). End of input quits.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// This is the help text printed at start and after an unknown command, so it must list the
        /// cases that Run handles.
        /// </summary>
        public const string Commands =
            "tap NAME | down X Y | move X Y | up X Y | back | rotate portrait|landscape|left|right | resize W H | frames N | "
            + "deactivate | activate | obscure [locked] | unobscure | answer ok|cancel | key NAME | network on|off | othermusic on|off | xbox signout | screen | quit";

        public static App App { get; private set; }

        /// <summary>The game's page; null while another page (a Facebook dialog's web view) is in front of it.</summary>
        public static MainPage_WP8 Page
        {
            // Page is read fresh from the frame's content each time, so callers check it for null
            // before touching the game's page.
            get { return App.RootFrame.Content as MainPage_WP8; }
        }

        public static void Main()
        {
            Start();
            Console.WriteLine("Commands: " + Commands);
            string line;
            // The loop ends at end of input, where ReadLine returns null, or when Run returns
            // false; Close runs in both cases.
            while ((line = Console.ReadLine()) != null && Run(line))
            {
            }
            Close();
        }

        public static void Start()
        {
            Ended = false;
            // The host handler is registered and the scenes are set up before the App object
            // exists, so both are in place before any game code runs.
            WWW.RegisterHost("graph.facebook.com", WindowsPhone.Web.FacebookGraph.Answer);
            Scenes.GameScenes.Register();
            App = new App();
            PhoneApplicationService.Current.RaiseLaunching();
            App.RootFrame.Navigate(new Uri("/MainPage_WP8.xaml", UriKind.Relative));
            // The dispatcher is pumped between Navigate and RaiseLoaded, so work queued by the
            // navigation runs before Page is read.
            Dispatcher.Pump();
            Page.RaiseLoaded();
            Step(2);
            Console.WriteLine("Started: screen " + Screen.width + "x" + Screen.height + " " + Screen.orientation
                + ", scene '" + Application.loadedLevelName + "', Xbox Live " + (XBLivePlugin.LivePlugin.Instance != null ? "started" : "not started"));
            PrintScreen();
        }

        /// <summary>Runs the UI thread's queue and one frame of the player, count times.</summary>
        public static void Step(int count = 1)
        {
            // The loop stops early once Ended is set; a count of 0 runs nothing.
            for (int i = 0; i < count && !Ended; i++)
            {
                try
                {
                    Dispatcher.Pump();
                }
                catch (Exception e)
                {
                    // As on the phone: an exception nothing caught goes to the app's handler,
                    // and ends the app unless that marks it handled.
                    if (!System.Windows.Application.RaiseUnhandledException(e))
                    {
                        Console.WriteLine("Unhandled exception, the app ends: " + e.Message);
                        Ended = true;
                    }
                }
                // The player still steps in the iteration where an exception ended the app; the
                // next iteration does not run.
                UnityPlayer.UnityApp.Step();
            }
        }

        /// <summary>True once an unhandled exception has ended the app.</summary>
        public static bool Ended { get; private set; }

        /// <summary>Carries out one typed command; false when the app has ended.</summary>
        public static bool Run(string line)
        {
            // Words are split on spaces with empty entries dropped, so extra spaces are ignored. A
            // blank line returns true without stepping a frame.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            // Only the command word is lowered; arguments are compared exactly as typed.
            switch (words[0].ToLowerInvariant())
            {
                case "tap":
                    // The rest of the line is joined back with single spaces, so objects whose
                    // names contain spaces can be tapped. GameObject.Find only finds active
                    // objects.
                    GameObject target = GameObject.Find(string.Join(" ", words.Skip(1)));
                    if (target == null)
                    {
                        Console.WriteLine("No active object named '" + string.Join(" ", words.Skip(1)) + "'");
                    }
                    else
                    {
                        // DontRequireReceiver lets a tap on an object with no OnClick handler pass
                        // silently.
                        target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    }
                    break;
                case "down":
                case "move":
                case "up":
                    if (Page == null)
                    {
                        Console.WriteLine("Touch: on the page in front, " + App.RootFrame.Source);
                        break;
                    }
                    // The phase is 0 for down, 1 for move and 2 for up, so "move 120 300" sends
                    // phase 1 at (120, 300).
                    Page.DrawingSurfaceBackground.Touch(0, words[0] == "down" ? 0 : words[0] == "move" ? 1 : 2, double.Parse(words[1]), double.Parse(words[2]));
                    break;
                case "back":
                    // Both values are read before the key press is raised, because handling the
                    // key can change the page stack and the ad's state.
                    bool canGoBack = App.RootFrame.CanGoBack;
                    bool video = Page != null && Page.VideoAd.State == Microsoft.Advertising.Mobile.UI.InterstitialAdState.Showing;
                    // The app closes only when nothing kept the key and there is no page to go
                    // back to. In that case Run returns false at once, without stepping a frame.
                    if (!App.RootFrame.RaiseBackKeyPress() && !canGoBack)
                    {
                        Console.WriteLine("Back was not kept by the game: the app closes.");
                        return false;
                    }
                    Console.WriteLine(video ? "Back: taken by the video ad." : canGoBack ? "Back: to the previous page." : "Back: sent to the game as Escape.");
                    break;
                case "rotate":
                    if (Page == null)
                    {
                        Console.WriteLine("Orientation: the page in front turns, " + App.RootFrame.Source);
                        break;
                    }
                    // Any word other than portrait, left or right turns the page to plain
                    // Landscape.
                    Page.RaiseOrientationChanged(words[1] == "portrait" ? PageOrientation.Portrait
                        : words[1] == "left" ? PageOrientation.LandscapeLeft
                        : words[1] == "right" ? PageOrientation.LandscapeRight : PageOrientation.Landscape);
                    Console.WriteLine("Orientation: " + Screen.orientation + ", screen " + Screen.width + "x" + Screen.height);
                    break;
                case "resize":
                    // The window takes a new size, as a snapped Windows window does.
                    UnityPlayer.UnityApp.SetRenderResolution(int.Parse(words[1]), int.Parse(words[2]));
                    Console.WriteLine("Window: screen " + Screen.width + "x" + Screen.height);
                    break;
                case "frames":
                    Step(int.Parse(words[1]));
                    // The frames command does its own stepping, so it returns here instead of
                    // taking the extra Step below.
                    return !Application.isQuitting && !Ended;
                case "deactivate":
                    PhoneApplicationService.Current.RaiseDeactivated();
                    Console.WriteLine("Deactivated: player paused " + UnityPlayer.UnityApp.IsPaused);
                    break;
                case "activate":
                    PhoneApplicationService.Current.RaiseActivated();
                    UnityPlayer.UnityApp.Activate();
                    Console.WriteLine("Activated: player paused " + UnityPlayer.UnityApp.IsPaused);
                    break;
                case "obscure":
                    App.RootFrame.RaiseObscured(words.Length > 1 && words[1] == "locked");
                    Console.WriteLine("Obscured: the game loses focus.");
                    break;
                case "unobscure":
                    App.RootFrame.RaiseUnobscured();
                    Console.WriteLine("Unobscured: the game has focus again.");
                    break;
                case "answer":
                    // Queues the answer for a later message box; any word other than "ok" is taken
                    // as Cancel.
                    MessageBox.Answers.Enqueue(words[1] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                    break;
                case "key":
                    // A key of a keyboard (a UnityEngine.KeyCode name): down for a frame, then let go.
                    KeyCode key;
                    // Enum.TryParse also accepts numbers, so IsDefined rejects a number that names
                    // no KeyCode. Names are matched ignoring case.
                    if (words.Length < 2 || !Enum.TryParse(words[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                    {
                        Console.WriteLine("No key named '" + (words.Length < 2 ? "" : words[1]) + "'");
                        break;
                    }
                    Input.PressKey(key);
                    Step();
                    // The key is released after one frame, and the Step below then runs a frame
                    // with the key up.
                    Input.ReleaseKey(key);
                    break;
                case "network":
                    // Network off turns flight mode on, and any other word turns it off.
                    Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.FlightMode = words[1] == "off";
                    Console.WriteLine("Network: " + (Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable ? "on" : "off"));
                    break;
                case "othermusic":
                    // The phone's own music player starts or stops its music, over the game's.
                    Microsoft.Xna.Framework.Media.MediaPlayer.ChangeOtherMusic(words[1] == "on");
                    Console.WriteLine("Other music: " + (words[1] == "on" ? "playing" : "stopped"));
                    break;
                case "xbox":
                    // Xbox Live signs the gamer out by itself, as when they sign in on another device.
                    try
                    {
                        WindowsPhone.Xbox.XboxLiveServer.SignOutUser(0);
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        // A failed sign-out is printed rather than ending the command loop.
                        Console.WriteLine("[Xbox] " + e.Message);
                    }
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    // quit returns without stepping a frame; Main then calls Close.
                    return false;
                default:
                    Console.WriteLine("Unknown command. " + Commands);
                    break;
            }
            // Every other command ends with one frame, so its effect is visible to the next
            // command.
            Step();
            return !Application.isQuitting && !Ended;
        }

        public static void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Console.WriteLine("Closed.");
        }

        /// <summary>Prints what the phone page shows and the player's active objects.</summary>
        public static void PrintScreen()
        {
            if (Page == null)
            {
                Console.WriteLine("Page: " + App.RootFrame.Source + " in front of the game's page (Back closes it)");
            }
            else
            {
                Console.WriteLine("Page: splash " + Page.StartupStuff.Visibility + ", banner " + Page.BannerAd.Visibility
                    + " (" + Page.BannerAd.ApplicationId + " / " + Page.BannerAd.AdUnitId + ")"
                    + (Page.BannerAskedFor ? ", asked for by the game" : "")
                    + (Page.VideoAd.State == Microsoft.Advertising.Mobile.UI.InterstitialAdState.Showing ? ", a video ad plays over it" : ""));
            }
            // The first active tile is the one printed; a null count prints as 0.
            FlipTileData tile = ShellTile.ActiveTiles.First().Shown;
            Console.WriteLine("Start tile: front " + (tile.BackgroundImage == null ? "-" : tile.BackgroundImage.OriginalString)
                + ", back \"" + tile.BackContent + "\", wide back \"" + tile.WideBackContent + "\", count " + (tile.Count ?? 0));
            Console.WriteLine("Scene '" + Application.loadedLevelName + "':");
            // Only root objects are listed here, and PrintObject descends from each.
            // FindObjectsOfType returns only active objects.
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.transform.parent == null))
            {
                PrintObject(go.transform, "  ");
            }
            Scenes.ScreenText.PrintSections();
        }

        private static void PrintObject(Transform t, string indent)
        {
            // Components other than the Transform are named by their type, and ScreenText adds any
            // text it describes for the object.
            Console.WriteLine(indent + t.name + " [" + string.Join(", ", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name)) + "]"
                + Scenes.ScreenText.Describe(t.gameObject));
            foreach (Transform child in t)
            {
                // Inactive children, and everything under them, are left out.
                if (child.gameObject.activeInHierarchy)
                {
                    PrintObject(child, indent + "  ");
                }
            }
        }
    }
}

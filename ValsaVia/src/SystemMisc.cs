/*
 * Connects the game's JALVANEXMetroBridge hooks to Windows Phone services. Initialize assigns one
 * delegate per hook and registers the web view page's callbacks, so the hooks hold these delegates
 * only after it runs. Work on the phone's UI (message boxes, tiles, tasks, the tray) is posted
 * with WindowsPlugin.RunOnUIThread, and answers go back to the game through RunOnAppThread. The
 * review prompt keeps its state in IsolatedStorageSettings between runs, and SetReviewURL decides
 * whether the prompt opens that address or the store's review task.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
using Windows.ApplicationModel;
using ValsaVia.Pages;

namespace ValsaVia
{
    /// <summary>
    /// The phone's system services for the game: the QA flag, network state, version, popups, the
    /// review prompt, the live tile and its badge, the status ring and the in-app web view.
    /// </summary>
    public sealed class SystemMisc
    {
        /// <summary>
        /// Null until SetReviewURL is called, which makes ShowAskForReview use
        /// MarketplaceReviewTask.
        /// </summary>
        string m_reviewURL;

        public void Initialize( object page )
        {
            // This is a method group, not a value, so the qa setting is read each time the hook is
            // called.
            JALVANEXMetroBridge._dbEnabled = IsQABuild;
            JALVANEXMetroBridge._IsOnTheInternet = () => DeviceNetworkInformation.IsNetworkAvailable;
            JALVANEXMetroBridge._IsTouchPresent = () => true;
            // User music counts as playing whenever the game lacks control of the media player.
            JALVANEXMetroBridge._IsUserMusicPlaying = () => !MediaPlayer.GameHasControl;
            JALVANEXMetroBridge._GetVersion = GetVersion;
            JALVANEXMetroBridge._OpenURL = (string url) => WindowsPlugin.RunOnUIThread( () => new WebBrowserTask { Uri = new Uri( url ) }.Show() );
            JALVANEXMetroBridge._ShowPopup = ShowPopup;
            JALVANEXMetroBridge._ShowYesNoPopup = ShowYesNoPopup;
            JALVANEXMetroBridge._ShowAskForReview = ShowAskForReview;
            JALVANEXMetroBridge._AddTileNotification = (object info) => UpdateTile( (JALVANEXMetroBridge.TileNotifyInfo)info );
            JALVANEXMetroBridge._ClearTile = () => WindowsPlugin.RunOnUIThread( () => AppTile.Update( new FlipTileData { BackContent = "", WideBackContent = "", BackgroundImage = new Uri( "", UriKind.Relative ) } ) );
            JALVANEXMetroBridge._UpdateBadgeNumber = (uint count) => WindowsPlugin.RunOnUIThread( () => AppTile.Update( new FlipTileData { Count = (int)count } ) );
            JALVANEXMetroBridge._ClearBadge = () => WindowsPlugin.RunOnUIThread( () => AppTile.Update( new FlipTileData { Count = 0 } ) );
            // Each call puts a new indeterminate indicator on the tray, shown or hidden according
            // to bShow.
            JALVANEXMetroBridge._ShowStatusRing = (bool bShow) => WindowsPlugin.RunOnUIThread( () =>
            {
                SystemTray.ProgressIndicator = new ProgressIndicator { IsIndeterminate = true, IsVisible = bShow };
            } );

            WebViewPage.RegisterUnityCallbacks();
        }

        public void SetReviewURL( string url )
        {
            m_reviewURL = url;
        }

        /// <summary>A QA build is one whose settings hold "qa" = true.</summary>
        static bool IsQABuild()
        {
            bool bQA;
            // TryGetValue leaves bQA false when the key is missing, so a build is not a QA build
            // by default.
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue( "qa", out bQA ) && bQA;
        }

        static string GetVersion()
        {
            var v = Package.Current.Id.Version;
            return v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
        }

        static ShellTile AppTile
        {
            // Looked up on every use; the first entry of ActiveTiles is the app's own tile, even
            // when it is not pinned.
            get { return ShellTile.ActiveTiles.First(); }
        }

        static void ShowPopup( string title, string text, Action onClosed )
        {
            WindowsPlugin.RunOnUIThread( () =>
            {
                // MessageBox.Show blocks the UI thread until the box is dismissed, so onClosed is
                // posted only after the user closes it.
                MessageBox.Show( text, title, MessageBoxButton.OK );
                if (onClosed != null)
                {
                    WindowsPlugin.RunOnAppThread( () => onClosed() );
                }
            } );
        }

        static void ShowYesNoPopup( string title, string text, Action onNo, Action onYes )
        {
            WindowsPlugin.RunOnUIThread( () =>
            {
                // Any result other than OK picks onNo; note that onNo comes before onYes in the
                // arguments.
                Action answer = MessageBox.Show( text, title, MessageBoxButton.OKCancel ) == MessageBoxResult.OK ? onYes : onNo;
                if (answer != null)
                {
                    WindowsPlugin.RunOnAppThread( () => answer() );
                }
            } );
        }

        /// <summary>
        /// Asks for a review once the prompt has been skipped the given number of times and the
        /// given hours have passed since the last "not now"; after a review it never asks again.
        /// </summary>
        void ShowAskForReview( string title, string message, int hours, int skips, Action onDone )
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            bool bReviewed;
            int skipped;
            DateTime notBefore;
            settings.TryGetValue( "review_done", out bReviewed );
            settings.TryGetValue( "review_skips", out skipped );
            // Example with skips 3 and hours 48: calls that find 0, 1 and 2 skips only count up,
            // and the next call, with no future not-before time, shows the prompt. "Not now" sets
            // the not-before time 48 hours ahead and resets the count, so three more calls and
            // those hours must pass before it shows again. Once review_done is set, this branch is
            // always taken.
            if (bReviewed || skipped < skips || (settings.TryGetValue( "review_not_before", out notBefore ) && DateTime.Now < notBefore))
            {
                settings["review_skips"] = skipped + 1;
                settings.Save();
                return;
            }
            WindowsPlugin.RunOnUIThread( () =>
            {
                if (MessageBox.Show( message, title, MessageBoxButton.OKCancel ) == MessageBoxResult.OK)
                {
                    settings["review_done"] = true;
                    if (m_reviewURL != null)
                    {
                        new WebBrowserTask { Uri = new Uri( m_reviewURL ) }.Show();
                    }
                    else
                    {
                        new MarketplaceReviewTask().Show();
                    }
                }
                else
                {
                    settings["review_not_before"] = DateTime.Now.AddHours( hours );
                    settings["review_skips"] = 0;
                }
                settings.Save();
                if (onDone != null)
                {
                    WindowsPlugin.RunOnAppThread( () => onDone() );
                }
            } );
        }

        /// <summary>Shows the tile XML's first image on the front and its texts, if any, on the back.</summary>
        static void UpdateTile( JALVANEXMetroBridge.TileNotifyInfo info )
        {
            XDocument xml = XDocument.Parse( info.m_xml );
            var bindings = xml.Descendants( "binding" ).ToList();
            // A binding without text leaves the back of the tile as it was.
            Func<string, string> textOf = (string template) =>
            {
                // Templates match by prefix, and the texts of all matching bindings are joined
                // with single spaces: two texts "a" and "b" in a TileWide310x150 binding give "a
                // b".
                string text = string.Join( " ", bindings.Where( b => ((string)b.Attribute( "template" )).StartsWith( template ) ).Descendants( "text" ).Select( t => t.Value ) );
                return text.Length > 0 ? text : null;
            };
            // Only the first image anywhere in the XML is used; with none, BackgroundImage stays
            // null and the front image is left as it was.
            XElement image = xml.Descendants( "image" ).FirstOrDefault();
            WindowsPlugin.RunOnUIThread( () => AppTile.Update( new FlipTileData
            {
                BackContent = textOf( "TileSquare150x150" ),
                WideBackContent = textOf( "TileWide310x150" ),
                BackgroundImage = image == null ? null : new Uri( (string)image.Attribute( "src" ), UriKind.RelativeOrAbsolute )
            } ) );
        }
    }
}

/*
 * Hosts the Unity game on a phone page and connects it to the ads and other plugins. The
 * constructor wires the WinRT bridge, the first Loaded event sizes and attaches the Unity
 * renderer, and Unity's loaded callback then registers ad callbacks on the game bridges. The game
 * calls ShowBanner and PlayVideoAd from its own thread, so both hop onto the UI dispatcher. Video
 * outcomes travel back the other way through UnityApp.BeginInvoke. Banner display and banner
 * errors share m_bBannerShowing and m_lastNoBanner to hold the banner hidden for a minute after a
 * failure.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using System.Windows.Interop;
using BridgeInterface;
using ValsaVia;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Advertising.Mobile.UI;

namespace UglyCastle
{
    public partial class MainPage_WP8 : PhoneApplicationPage
    {
        /// <summary>
        /// Set on the first Loaded so that later Loaded events on this page do not set up Unity a
        /// second time.
        /// </summary>
        private bool _unityStartedLoading = false;
        private WindowsPlugin m_JALVANEX;
        private const string kVideoAdUnitId = "YOUR_PUBCENTER_VIDEO_AD_UNIT_ID";

        /// <summary>The full-screen video ad that the game plays through UC_AdsCfg._UCPlayVideoAd.</summary>
        public readonly InterstitialAd VideoAd = new InterstitialAd();

        /// <summary>
        /// Keys are upper-cased culture names, matched against CurrentCulture.Name after ToUpper in
        /// Unity_Loaded.
        /// </summary>
        private Dictionary<string, string> m_adUnitMappings = new Dictionary<string, string>()
        {
            {"EN-AU", "AD_UNIT_ID_EN_AU"},
            {"PT-BR", "AD_UNIT_ID_PT_BR"},
            {"EN-CA", "AD_UNIT_ID_EN_CA"},
            {"FR-CA", "AD_UNIT_ID_FR_CA"},
            {"FR-FR", "AD_UNIT_ID_FR_FR"},
            {"DE-DE", "AD_UNIT_ID_DE_DE"},
            {"IT-IT", "AD_UNIT_ID_IT_IT"},
            {"JA-JP", "AD_UNIT_ID_JA_JP"},
            {"ES-ES", "AD_UNIT_ID_ES_ES"},
            {"EN-GB", "AD_UNIT_ID_EN_GB"},
            {"EN-US", "AD_UNIT_ID_EN_US"},
        };

        public MainPage_WP8()
        {
            //See https://github.com/Unity-Technologies/WP8Support/wiki/WP8-Scripting
            WinRTBridge.WinRTBridge bridge = new WinRTBridge.WinRTBridge();
            UnityPlayer.UnityApp.SetBridge(bridge);

            InitializeComponent();

            // This runs after InitializeComponent because DrawingSurfaceBackground exists only
            // once the XAML has been loaded.
            bridge.Control = DrawingSurfaceBackground;
        }

        private void DrawingSurfaceBackground_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_unityStartedLoading)
            {
                _unityStartedLoading = true;

                m_JALVANEX = new WindowsPlugin(false);
                
                // The loaded callback is not assumed to run on the UI thread, so it is queued on
                // the page dispatcher before Unity_Loaded touches any controls.
                UnityPlayer.UnityApp.SetLoadedCallback(() =>
                {
                    this.Dispatcher.BeginInvoke(Unity_Loaded);
                });

                var content = Application.Current.Host.Content;
                // ScaleFactor is a percentage, so this rounds to physical pixels: 480 wide at 150
                // gives 720, and 480 at 160 gives 768.
                int width = (int)(Math.Floor((content.ActualWidth * content.ScaleFactor) / 100 + 0.5));
                int height = (int)(Math.Floor((content.ActualHeight * content.ScaleFactor) / 100 + 0.5));

                UnityPlayer.UnityApp.SetNativeResolution(width, height);
                UnityPlayer.UnityApp.SetRenderResolution(width, height);
                UnityPlayer.UnityApp.SetOrientation((int)Orientation);

                DrawingSurfaceBackground.SetBackgroundContentProvider(UnityPlayer.UnityApp.GetBackgroundContentProvider());
                DrawingSurfaceBackground.SetBackgroundManipulationHandler(UnityPlayer.UnityApp.GetManipulationHandler());
            }
        }

        private void Unity_Loaded()
        {
            m_JALVANEX.Initialize(null);
            m_JALVANEX.SetReviewURL("http://go.microsoft.com/fwlink/?LinkId=386385");

            string locale = "US-EN";
            string adId = "AD_UNIT_ID_DEFAULT";
            // This overwrites the "US-EN" default, so only the culture name is matched: "en-US"
            // becomes "EN-US" and maps to AD_UNIT_ID_EN_US, while an unlisted culture keeps
            // AD_UNIT_ID_DEFAULT.
            locale = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToUpper();

            if ( m_adUnitMappings.ContainsKey(locale))
            {
                adId = m_adUnitMappings[locale];
            }        

            // When _dbEnabled returns true, the banner gets fixed test ids instead of the unit
            // chosen above.
            if (JALVANEXMetroBridge._dbEnabled())
            {
                BannerAd.ApplicationId = "test_client";
                BannerAd.AdUnitId = "Image480_80";
            }
            else
            {
                BannerAd.ApplicationId = "YOUR_PUBCENTER_APPLICATION_ID";
                BannerAd.AdUnitId = adId;
            }

            // From here on the game can show or hide ads through these delegates.
            JALVANEXMetroBridge._ShowBannerAd = ShowBanner;
            JALVANEXMetroBridge._ShowLargeAd = ShowLargeAd;

            // The video ad is handed on the same way: shown once it is ready, and how it ended goes
            // back to the game through _UCVideoResult.
            UC_AdsCfg._UCPlayVideoAd = PlayVideoAd;
            // RequestAd only loads the ad, and it is shown as soon as AdReady fires.
            VideoAd.AdReady += (sender, e) => VideoAd.Show();
            VideoAd.Completed += (sender, e) => VideoResult(true);
            VideoAd.Cancelled += (sender, e) => VideoResult(false);
            VideoAd.ErrorOccurred += OnVideoAdError;

            StartupStuff.Visibility = System.Windows.Visibility.Collapsed;

            XBLivePlugin.Leaderboards.AddLeaderboard( "Overall", 1 );

            XBLivePlugin.LivePlugin.Initialize("WP8 N/A");
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Returning true cancels the back navigation, so the page stays open when Unity
            // consumes the key.
            e.Cancel = UnityPlayer.UnityApp.BackButtonPressed();
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            UnityPlayer.UnityApp.SetOrientation((int)e.Orientation);
        }

        private bool m_bBannerShowing=false;
        /// <summary>
        /// Time of the last banner error, read by ShowBanner. MinValue lets the first request show
        /// the banner.
        /// </summary>
        private DateTime m_lastNoBanner = DateTime.MinValue;
        public void ShowBanner(bool bShow)
        {
            // Recorded on the caller's thread before dispatching, so OnBannerAdError sees the
            // request without waiting for the UI update.
            m_bBannerShowing=bShow;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if ( bShow )
                    {
                        // Keeps the banner hidden for 60 seconds after an error: with an error at
                        // 10:00:00, a show request at 10:00:30 leaves it collapsed, and one at
                        // 10:01:05 makes it visible.
                        if ((DateTime.Now - m_lastNoBanner).TotalSeconds < 60)   
                        {
                            BannerAd.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            BannerAd.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        BannerAd.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    
                }
            );   
        }

        /// <summary>Whether the game asks for the banner (it shows once the ad control has an ad).</summary>
        internal bool BannerAskedFor
        {
            get { return m_bBannerShowing; }
        }

        /// <summary>Called by the game on its own thread: the video ad is requested on the UI thread.</summary>
        public void PlayVideoAd()
        {
            // The request reuses the banner's ApplicationId, so it depends on Unity_Loaded having
            // set that id first.
            Deployment.Current.Dispatcher.BeginInvoke(() => VideoAd.RequestAd(AdType.Video, BannerAd.ApplicationId, kVideoAdUnitId));
        }

        private void OnVideoAdError(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            Debug.LogError("Video ad error: " + e.Error.Message);
            VideoResult(false);
        }

        /// <summary>How the video ended goes back to the game on its own thread.</summary>
        private void VideoResult(bool bCompleted)
        {
            // Completed and Cancelled arrive on the UI thread, so the result is queued back onto
            // the game thread before _UCVideoResult is called.
            UnityPlayer.UnityApp.BeginInvoke(() => UC_AdsCfg._UCVideoResult(bCompleted));
        }

        public void ShowLargeAd(bool bShow)
        {
            if ( bShow )
            {
                // Only a show request throws; a hide request simply returns.
                throw new Exception("ShowLargeAd - not currently valid on wp8");
            }
        }

        private void OnBannerAdError(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            Debug.LogError("Banner AdControl error: " + e.Error.ToString());
            
            // only refresh when we're supposed to show
            if ( m_bBannerShowing )
            {
                // Both the timestamp and the visibility change are made on the UI thread, in the
                // same order ShowBanner reads them.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        m_lastNoBanner = DateTime.Now;
                        BannerAd.Visibility = System.Windows.Visibility.Collapsed;
                    } 
                );
            }
        }

        private void LargeAdCloseButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

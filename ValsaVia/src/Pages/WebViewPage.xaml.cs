/*
 * Hosts the in-app web view as its own page in the app's root frame. RegisterUnityCallbacks points
 * the bridge's open and close hooks at static methods, which navigate the root frame to this page
 * or back from it. A URL string travels in the query; a Uri travels through a static field. When
 * shown, the page loads the pending target into the browser control. It then forwards each
 * finished load and each Back-key press to WebViewModel's handlers, which drive the flows waiting
 * on the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace ValsaVia.Pages
{
    public partial class WebViewPage : PhoneApplicationPage
    {

        public delegate void OnCompleteDelegate( string result );

        public static OnCompleteDelegate m_OnSuccessDelegate;
        public static OnCompleteDelegate m_OnFailDelegate;

        /// <summary>
        /// Set by ShowWebView and cleared by the next OnNavigatedTo; when set, it takes priority
        /// over the dest query value.
        /// </summary>
        static Uri m_pendingUri = null;

        internal static void RegisterUnityCallbacks()
        {
            JALVANEXMetroBridge._OpenURLFrame = ShowWebViewURL;
            JALVANEXMetroBridge._OpenURIFrame = ShowWebView;
            // Close is wrapped so that a call from any thread is posted to the UI dispatcher
            // before it touches the frame.
            JALVANEXMetroBridge._CloseWebFrame = WindowsPlugin.CreateRunOnUIThreadDelegate( HideWebView ).Invoke;
        }

        private static void NavigateToXAML( string webUrl )
        {
            WindowsPlugin.RunOnUIThread( () =>
            {
                Uri url = new Uri( "/Pages/WebViewPage.xaml" + (webUrl != null ?"?dest=" + Uri.EscapeDataString( webUrl ) : ""), UriKind.Relative );
                WindowsPlugin.RootFrame.Navigate( url );
            } );
        }

        private static void ShowWebViewURL( string url )
        {
            // Clearing the field makes the query value the one OnNavigatedTo uses.
            m_pendingUri = null;
            NavigateToXAML( url );
        }

        private static void ShowWebView( object uriObj )
        {
            m_pendingUri = (Uri)uriObj;
            NavigateToXAML( null );
        }

        private static void HideWebView()
        {
            // Goes back only when this page is on top and there is history, so calling it while
            // the page is not shown does nothing.
            if (WindowsPlugin.RootFrame.Content is WebViewPage && WindowsPlugin.RootFrame.CanGoBack)
            {
                WindowsPlugin.RootFrame.GoBack();
            }
        }

        public WebViewPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo( NavigationEventArgs e )
        {
            base.OnNavigatedTo( e );

            if (m_pendingUri != null)
            {
                webBrowser1.Navigate( m_pendingUri );
                m_pendingUri = null;
            }
            else
            {
                string dest = "";
                if (NavigationContext.QueryString.TryGetValue( "dest", out dest ))
                {
                    webBrowser1.Navigate( new Uri( dest ) );
                }
            }
        }

        /// <summary>The user closes the web view with the Back key.</summary>
        protected override void OnBackKeyPress( System.ComponentModel.CancelEventArgs e )
        {
            base.OnBackKeyPress( e );
            // The back navigation is not cancelled here, so the page closes as well as notifying
            // the manual-close handler.
            if (WebViewModel.Instance.m_onWebViewManualClose != null)
            {
                WebViewModel.Instance.m_onWebViewManualClose();
            }
        }

        private void webBrowser1_Navigated( object sender, NavigationEventArgs e )
        {
        }

        private void webBrowser1_LoadCompleted( object sender, System.Windows.Navigation.NavigationEventArgs e )
        {
            if ( WebViewModel.Instance.m_onWebViewLoaded != null )
            {
                // Every completed load is reported as success with its URI; the sign-in, logout
                // and dialog handlers decide from that URI whether their flow is done.
                WebViewModel.Instance.m_onWebViewLoaded( true, e.Uri );
            }
        }
    }
}

/*
 * Implements Facebook sign-in, sign-out and dialogs by opening pages in the in-app web view and
 * watching which URLs it loads. The constructor assigns its methods to the JALVANEXFacebook hooks.
 * Each flow subscribes a handler to WebViewModel's load event (and, for dialogs, its manual-close
 * event) before opening the page; that handler unsubscribes itself and closes the frame when the
 * flow ends. Results go back through JALVANEXFacebook delegates scheduled with RunOnAppThread. A
 * successful sign-in stores the access token, which ReturnToken and SignOut then use.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using UnityPlayer;

using Facebook;

namespace ValsaVia
{    
    class FacebookPlugin
    {
        #region FB Stuff

        /// <summary>
        /// FB app id (issued upon app registration).
        /// </summary>
        private string _facebookAppId = "";

        /// <summary>
        /// Dialog URLs name this as their redirect, and CheckShowDialogRedirect treats any load
        /// whose URL starts with it as the end of the dialog.
        /// </summary>
        private string _redirectUri = @"https://www.facebook.com/connect/blank.html";

        /// <summary>
        /// facebook client - provides login url
        /// </summary>
        private FacebookClient _fb = new FacebookClient();

        /// <summary>
        /// Stays empty until a sign-in succeeds; SignOut sends it in the logout URL but does not
        /// reset it.
        /// </summary>
        private string m_token = string.Empty;
        #endregion


        public delegate void ResultsDelegate(object results);
        public delegate void FBDelegateWithResults(string token, ResultsDelegate del);

         
        public FacebookPlugin()
        {
            JALVANEXFacebook._metroInit = Init;
            JALVANEXFacebook._metroSignIn = SignIn;
            JALVANEXFacebook._metroSignOut = SignOut;
            JALVANEXFacebook._metroGetToken = ReturnToken;
            JALVANEXFacebook._metroDialogDelegate = ShowDialog;
        }

        public void Init( string appId )
        {
            _facebookAppId = appId;
        }

        string ReturnToken()
        {
            return m_token;
        }

        /// <summary>
        /// Runs on every page load during sign-in. An OAuth callback URL removes this handler and
        /// either reports success with its token or falls through to the failure path. Any other
        /// URL is ignored unless its path contains help.php, which counts as failure. A load with
        /// bSuccess false also fails. Every ending path closes the web frame, so later loads are
        /// not read as sign-in steps.
        /// </summary>
        void CheckFBSignInRedirect( bool bSuccess, Uri uri )
        {
            if (bSuccess)
            {
                FacebookOAuthResult fba;
                if (_fb.TryParseOAuthCallbackUrl( uri, out fba ))
                {
                    WebViewModel.Instance.m_onWebViewLoaded -= this.CheckFBSignInRedirect;

                    if (fba.IsSuccess)
                    {
                        var token = fba.AccessToken;
                        var expireTime = fba.Expires;

                        LoginSucceeded( token );
                        JALVANEXMetroBridge.CloseWebFrame();
                        return;
                    }
                }
                else
                {
                    if (uri.AbsolutePath.Contains( "help.php" ))
                    {
                        LoginFailed( "Failed" );

                        WebViewModel.Instance.m_onWebViewLoaded -= this.CheckFBSignInRedirect;
                        JALVANEXMetroBridge.CloseWebFrame();
                        return;
                    }
                    return;
                }
            }

            LoginFailed( "Failed" );

            WebViewModel.Instance.m_onWebViewLoaded -= this.CheckFBSignInRedirect;
            JALVANEXMetroBridge.CloseWebFrame();
        }

        public void SignIn( string permissions, string inRedirectURL )
        {
            // The login page must be opened from the UI thread, so the work is posted to the
            // dispatcher and SignIn returns before it runs.
            WindowsPlugin.RunOnUIThread( delegate
            {
                SignInImpl( permissions, inRedirectURL );
            } );
        }

        void SignInImpl( string permissions, string inRedirectURL )
        {
            // Redirect used when the caller passes null.
            string redirectUrl = "https://www.facebook.com/connect/login_success.html";
            if (inRedirectURL != null)
            {
                redirectUrl = inRedirectURL;
            }
            
            try
            {
                // response_type token asks for the access token to come back in the redirect URL,
                // which CheckFBSignInRedirect then parses.
                var loginUrl = _fb.GetLoginUrl(
                    new
                    {
                        client_id = _facebookAppId,
                        redirect_uri = redirectUrl,
                        scope = permissions,
                        display = "popup",
                        response_type = "token"
                    });

                // The handler is subscribed before the frame opens, so the first load is not
                // missed.
                WebViewModel.Instance.m_onWebViewLoaded += this.CheckFBSignInRedirect;
                JALVANEXMetroBridge.OpenURIFrame( loginUrl );
            }
            catch (Exception ex)
            {
                // An exception thrown by GetLoginUrl happens before the handler is subscribed, so
                // only the failure callback runs.
                LoginFailed( ex.Message );
            }          
        }

        /// <summary>
        /// Closes the frame on the first load after logout, whatever its URL or success flag.
        /// </summary>
        void LogoutDelegate( bool bSuccess, Uri uri )
        {
            WebViewModel.Instance.m_onWebViewLoaded -= this.LogoutDelegate;
            JALVANEXMetroBridge.CloseWebFrame();
        }

        public void SignOut()
        {
            WebViewModel.Instance.m_onWebViewLoaded += this.LogoutDelegate;

            var logoutUrl = _fb.GetLogoutUrl( new { next = "http://www.facebook.com", access_token = m_token } );
            JALVANEXMetroBridge.OpenURIFrame( logoutUrl );
        }

        /// <summary>
        /// Loads that do not start with _redirectUri, such as the dialog page itself, leave both
        /// handlers in place.
        /// </summary>
        void CheckShowDialogRedirect( bool bSuccess, Uri uri )
        {
            if ( uri.AbsoluteUri.StartsWith(_redirectUri))
            {
                WebViewModel.Instance.m_onWebViewLoaded -= this.CheckShowDialogRedirect;
                WebViewModel.Instance.m_onWebViewManualClose -= this.OnDialogClose;
                JALVANEXMetroBridge.CloseWebFrame();

                WindowsPlugin.RunOnAppThread( delegate()
                {
                    JALVANEXFacebook._metroOnDialogResult( true, uri.AbsoluteUri );
                } );
            }
        }

        /// <summary>
        /// Runs on a Back-key close. Both handlers are removed so a later load is not taken as this
        /// dialog's result, and the result is reported as false with the text closed.
        /// </summary>
        void OnDialogClose()
        {
            WebViewModel.Instance.m_onWebViewManualClose -= this.OnDialogClose;
            WebViewModel.Instance.m_onWebViewLoaded -= this.CheckShowDialogRedirect;
            WindowsPlugin.RunOnAppThread( delegate()
            {
                JALVANEXFacebook._metroOnDialogResult( false, "closed" );
            } );
        }

        /// <summary>
        /// Builds the URL from the dialog name, app id and _redirectUri, then appends each
        /// parameter with its value escaped; a null value becomes empty. For example, name feed
        /// with {to: "a b"} ends in &amp;to=a%20b. Returns null at once; the outcome arrives later
        /// through _metroOnDialogResult.
        /// </summary>
        object ShowDialog( object dlgName, object parameters )
        {
            string dialogUrl = "https://www.facebook.com/dialog/" + (dlgName as string) + "?app_id=" + _facebookAppId + "&redirect_uri=" + _redirectUri;
            var paramsDict = parameters as Dictionary<string, string>;

            foreach (var kvp in paramsDict)
            {
                dialogUrl += "&" + kvp.Key + "=" + Uri.EscapeDataString( kvp.Value ?? "" );
            }

            WebViewModel.Instance.m_onWebViewLoaded += this.CheckShowDialogRedirect;
            WebViewModel.Instance.m_onWebViewManualClose += this.OnDialogClose;

            Uri url = new Uri( dialogUrl );
            JALVANEXMetroBridge.OpenURIFrame( url );

            return null;
        }

        /// <summary>
        /// Does nothing when no failure delegate is assigned.
        /// </summary>
        void LoginFailed( string err )
        {
            if ( JALVANEXFacebook._metroOnSignInFailDelegate != null )
            {
                WindowsPlugin.RunOnAppThread( delegate()
                {
                    JALVANEXFacebook._metroOnSignInFailDelegate( err );
                } );
            }
        }

        void LoginSucceeded( string accessToken )
        {
            m_token = accessToken;


            if ( JALVANEXFacebook._metroOnSignInSuccessDelegate != null )
            {
                // The success delegate takes no arguments; the game reads the token back through
                // the _metroGetToken hook.
                WindowsPlugin.RunOnAppThread( new UIThreadDelegate( JALVANEXFacebook._metroOnSignInSuccessDelegate.Invoke ) );
            }
        }

        void LogoutComplete()
        {
        }
    }
}

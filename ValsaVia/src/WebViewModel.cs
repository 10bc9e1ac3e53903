/*
 * Provides one lazily created shared instance holding two nullable callback fields, typed for a
 * web view load result (success flag and URI) and for a manual close.
 */
using System;

namespace ValsaVia
{
    class WebViewModel
    {
        private static WebViewModel _instance;
        public static WebViewModel Instance{
            get
            {
                // Created on the first read of Instance, then reused.
                if(_instance==null)
                {
                    _instance = new WebViewModel();                   
                }
                return _instance;
            }
        }

        public WebViewModel()
        {
            //Constructor
        }

        //Callbacks;
        public OnWebViewLoaded m_onWebViewLoaded = null;
        public OnWebViewClosed m_onWebViewManualClose = null;

        public delegate void OnWebViewLoaded(Boolean bSuccess, Uri resultingUri);
        public delegate void OnWebViewClosed();
    }
}

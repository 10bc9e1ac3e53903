/*
 * Creates and holds the platform helpers for the game and gives them shared thread-dispatch
 * methods. The constructor publishes itself as Instance and builds the trial-mode manager only for
 * trial builds. It then builds the store, analytics, serialization, async, system and Facebook
 * helpers; the store, analytics and Facebook helpers assign their bridge hooks as they are
 * constructed. RunOnUIThread posts work to the Silverlight dispatcher and RunOnAppThread posts it
 * to the Unity app thread. Each call to Update runs one async polling pass.
 */
using System.Windows;

using Windows.Storage;
using Windows.Foundation;
using Windows.ApplicationModel.Store;


using Microsoft.Xna.Framework.Media;

using UnityPlayer;

using FlurryWP8SDK.Models;


namespace ValsaVia
{
    public sealed class WindowsPlugin
    {
        /// <summary>
        /// Unlike RunOnUIThread, nothing is posted now: the returned delegate posts method each
        /// time it is invoked.
        /// </summary>
        public static UIThreadDelegate CreateRunOnUIThreadDelegate( UIThreadDelegate method )
        {
            return delegate()
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke( method );
            };
        }
        public static void RunOnUIThread( UIThreadDelegate method )
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke( method );
        }

        public static void RunOnAppThread( UIThreadDelegate method )
        {
            UnityApp.BeginInvoke( delegate()
            {
                method();
            } );
        }

        Serialization        m_serializeHelper;
        AsyncOpsManager      m_async;
        TrialModeManager     m_trialMode;
        IAPManager           m_iapManager;
        Analytics            m_analytics;
        SystemMisc           m_system;
        FacebookPlugin       m_fb;

        public static WindowsPlugin Instance { get; private set; }

        public static Microsoft.Phone.Controls.PhoneApplicationFrame RootFrame
        {
            get { return Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame; }
        }
        public WindowsPlugin( bool bIsTrialGame )
        {
            Instance = this;

            if (bIsTrialGame)
            {
                m_trialMode = new TrialModeManager();
            }

            m_iapManager = new IAPManager();
            m_analytics = new Analytics();

            m_serializeHelper = new Serialization();
            m_serializeHelper.Initialize();

            // IAPManager reads AsyncOpsManager.Instance only inside its posted UI-thread work, so
            // building it earlier than this line still finds the instance set.
            m_async = new AsyncOpsManager();
            m_system = new SystemMisc();

            m_fb = new FacebookPlugin();
        }

        public void Initialize( object page )
        {
            m_system.Initialize( page );
        }

        /// <summary>
        /// Each call runs one PollOps pass, which returns early when nothing is queued and throws
        /// if entered again from one of its own callbacks.
        /// </summary>
        public void Update()
        {
            if (m_async != null)
            {
                m_async.PollOps();
            }
        }

        public void SetReviewURL( string url )
        {
            m_system.SetReviewURL( url );
        }


    }
}

// Stand-in for the Microsoft Advertising SDK's banner AdControl: no ad is ever served, so the control
// shows nothing, and each time it is asked to show (made Visible) its ad request fails and it reports
// ErrorOccurred on the UI thread's dispatcher, as the real control does when no ad is available.
// The SDK's full-screen video ad (InterstitialAd): the ad service serves a video of no content, 15 s long,
// that plays over the page, a frame of it each time the UI thread runs (30 frames a second); watched to
// its end it reports Completed, and Back while it plays closes it and it reports Cancelled.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        internal AdErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }

        public string AdUnitId { get; set; }

        public bool IsAutoRefreshEnabled { get; set; }

        public event EventHandler<AdErrorEventArgs> ErrorOccurred;

        internal override void OnVisibilityChanged()
        {
            if (Visibility == Visibility.Visible)
            {
                Exception error = string.IsNullOrEmpty(ApplicationId) || string.IsNullOrEmpty(AdUnitId)
                    ? new InvalidOperationException("ApplicationId and AdUnitId must be set before an ad is requested.")
                    : new InvalidOperationException("No ad available for application " + ApplicationId + ", ad unit " + AdUnitId + ".");
                Dispatcher.BeginInvoke(delegate
                {
                    if (ErrorOccurred != null)
                    {
                        ErrorOccurred(this, new AdErrorEventArgs(error));
                    }
                });
            }
        }
    }

    public enum AdType
    {
        Video
    }

    public enum InterstitialAdState
    {
        NotReady,
        Ready,
        Showing,
        Closed
    }

    public class InterstitialAd
    {
        private const int kVideoSeconds = 15;
        private const int kVideoFramesPerSecond = 30;
        private readonly DispatcherTimer m_player = new DispatcherTimer();
        private PhoneApplicationFrame m_frame;
        private int m_framesShown;

        public InterstitialAd()
        {
            // No interval: the player shows the next frame each time the UI thread runs.
            m_player.Tick += delegate
            {
                if (++m_framesShown >= kVideoSeconds * kVideoFramesPerSecond)
                {
                    End("watched to the end", Completed);
                }
            };
        }

        public InterstitialAdState State { get; private set; }

        public event EventHandler AdReady;

        public event EventHandler Completed;

        public event EventHandler Cancelled;

        public event EventHandler<AdErrorEventArgs> ErrorOccurred;

        /// <summary>Asks the ad service for an ad; AdReady or ErrorOccurred follow on the UI thread.</summary>
        public void RequestAd(AdType type, string applicationId, string adUnitId)
        {
            Exception error = State == InterstitialAdState.Showing ? new InvalidOperationException("A video ad is showing already.")
                : string.IsNullOrEmpty(applicationId) || string.IsNullOrEmpty(adUnitId) ? new InvalidOperationException("ApplicationId and AdUnitId must be set before an ad is requested.")
                : null;
            if (error == null)
            {
                State = InterstitialAdState.Ready;
            }
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (error != null && ErrorOccurred != null)
                {
                    ErrorOccurred(this, new AdErrorEventArgs(error));
                }
                else if (error == null && AdReady != null)
                {
                    AdReady(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>Plays the ready video over the page, which takes the Back key while it plays.</summary>
        public void Show()
        {
            if (State != InterstitialAdState.Ready)
            {
                return;
            }
            State = InterstitialAdState.Showing;
            m_framesShown = 0;
            m_frame = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;
            if (m_frame != null)
            {
                m_frame.m_overlay = Back;
            }
            m_player.Start();
            Console.WriteLine("[Ad] A video ad plays over the page: " + kVideoSeconds + " s of no content.");
        }

        private bool Back()
        {
            End("closed with Back before its end", Cancelled);
            return true;
        }

        private void End(string how, EventHandler report)
        {
            m_player.Stop();
            if (m_frame != null)
            {
                m_frame.m_overlay = null;
            }
            State = InterstitialAdState.Closed;
            Console.WriteLine("[Ad] The video ad is " + how + ".");
            if (report != null)
            {
                report(this, EventArgs.Empty);
            }
        }
    }
}

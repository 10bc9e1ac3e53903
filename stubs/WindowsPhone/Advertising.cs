// Stand-in for the Microsoft Advertising SDK's banner AdControl: no ad is ever served, so the control
// shows nothing, and each time it is asked to show (made Visible) its ad request fails and it reports
// ErrorOccurred on the UI thread's dispatcher, as the real control does when no ad is available.
using System;
using System.Windows;
using System.Windows.Controls;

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
}

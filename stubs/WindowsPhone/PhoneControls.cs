// Stand-in for Microsoft.Phone.Controls: the phone's page and frame, and the WebBrowser control (which
// raises Navigated and LoadCompleted for each address it is sent to; the stand-in sites behind it may
// send it on).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
    }

    public class PhoneApplicationFrame : Frame
    {
        /// <summary>The back stack, most recent entry first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return m_backStack.AsEnumerable().Reverse().ToArray(); }
        }

        public JournalEntry RemoveBackEntry()
        {
            if (m_backStack.Count == 0)
            {
                return null;
            }
            JournalEntry entry = m_backStack[m_backStack.Count - 1];
            m_backStack.RemoveAt(m_backStack.Count - 1);
            return entry;
        }
    }

    public class WebBrowser : Control
    {
        public Uri Source { get; private set; }

        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event LoadCompletedEventHandler LoadCompleted;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Loads the address on the UI thread's dispatcher, as the phone's browser does.</summary>
        public void Navigate(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            Dispatcher.BeginInvoke(delegate
            {
                Load(uri);
            });
        }

        private void Load(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                var failed = new NavigationFailedEventArgs(uri, new ArgumentException("The browser loads only absolute addresses: " + uri.OriginalString));
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, failed);
                }
                return;
            }
            Console.WriteLine("[WebBrowser] " + uri.AbsoluteUri);
            Source = uri;
            var e = new NavigationEventArgs(null, uri, NavigationMode.New);
            if (Navigated != null)
            {
                Navigated(this, e);
            }
            if (LoadCompleted != null)
            {
                LoadCompleted(this, e);
            }
            Uri next = WindowsPhone.Web.FacebookSignInPage.Visit(uri);
            if (next != null)
            {
                Navigate(next);
            }
        }
    }
}

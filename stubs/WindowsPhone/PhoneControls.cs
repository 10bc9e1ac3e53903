// Stand-in for Microsoft.Phone.Controls: the phone's page (its orientations, Back key and orientation
// events) and frame (which the host hands the Back key, turns and overlays such as a call or the lock
// screen; a full-screen video ad shown over its pages takes the Back key first), and the WebBrowser
// control (which raises Navigated and LoadCompleted for each address it is sent to; the stand-in sites
// behind it may send it on).
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class ObscuredEventArgs : EventArgs
    {
        internal ObscuredEventArgs(bool isLocked)
        {
            IsLocked = isLocked;
        }

        /// <summary>True when the cover is the lock screen, false for another overlay (a call, a reminder).</summary>
        public bool IsLocked { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            SupportedOrientations = SupportedPageOrientation.Portrait;
            Orientation = PageOrientation.Portrait;
        }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (OrientationChanged != null)
            {
                OrientationChanged(this, e);
            }
        }

        /// <summary>Host hook: the Back key while this page is shown. Raises BackKeyPress; returns whether a handler cancelled it.</summary>
        public bool RaiseBackKeyPress()
        {
            var e = new CancelEventArgs();
            OnBackKeyPress(e);
            return e.Cancel;
        }

        /// <summary>
        /// Host hook: the device turns to the orientation. The page takes it if its SupportedOrientations allow
        /// it and raises OrientationChanged; returns whether it did.
        /// </summary>
        public bool RaiseOrientationChanged(PageOrientation orientation)
        {
            if (((int)orientation & (int)SupportedOrientations) == 0 || orientation == Orientation)
            {
                return false;
            }
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
            return true;
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        public event EventHandler<ObscuredEventArgs> Obscured;

        public event EventHandler Unobscured;

        /// <summary>What shows over the pages (a full-screen video ad) while it is set: it takes the Back key.</summary>
        internal Func<bool> m_overlay;

        /// <summary>
        /// Host hook: the Back key, as the phone hands it to the frame. Raises the current page's BackKeyPress
        /// and returns whether a handler cancelled it. When not cancelled the frame goes back if its back stack
        /// has an entry; with none, the phone closes the app (the host's part: PhoneApplicationService.RaiseClosing).
        /// An overlay over the pages takes the key first.
        /// </summary>
        public bool RaiseBackKeyPress()
        {
            if (m_overlay != null && m_overlay())
            {
                return true;
            }
            var page = Content as PhoneApplicationPage;
            bool cancelled = page != null && page.RaiseBackKeyPress();
            if (!cancelled && CanGoBack)
            {
                GoBack();
            }
            return cancelled;
        }

        /// <summary>Host hook: a call, a reminder or the lock screen (isLocked) covers the app, which keeps running.</summary>
        public void RaiseObscured(bool isLocked)
        {
            if (Obscured != null)
            {
                Obscured(this, new ObscuredEventArgs(isLocked));
            }
        }

        /// <summary>Host hook: the overlay raised by RaiseObscured is gone.</summary>
        public void RaiseUnobscured()
        {
            if (Unobscured != null)
            {
                Unobscured(this, EventArgs.Empty);
            }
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

        public event EventHandler<NavigationEventArgs> Navigated;

        public event LoadCompletedEventHandler LoadCompleted;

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

// Stand-in for Silverlight's System.Windows.Controls: content and panel controls, Image, the phone's
// DrawingSurfaceBackgroundGrid (which hands touches to the manipulation handler set on it), Page and
// Frame (navigation to a page's XAML by address, with a back stack).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        private readonly List<UIElement> m_children = new List<UIElement>();

        public IList<UIElement> Children
        {
            get { return m_children; }
        }

        /// <summary>The background brush, by its XAML text (a colour name or #code).</summary>
        public string Background { get; set; }
    }

    public class Grid : Panel
    {
    }

    public class Image : FrameworkElement
    {
        public Uri Source { get; set; }

        public System.Windows.Media.Stretch Stretch { get; set; }
    }

    /// <summary>
    /// The page's background surface that a native renderer (the Unity player) draws on. The renderer hands it
    /// its content provider and a manipulation handler, which gets the surface's touches.
    /// </summary>
    public class DrawingSurfaceBackgroundGrid : Grid
    {
        private object m_manipulationHandler;

        /// <summary>Takes the renderer's content provider; nothing is drawn here, so it is not kept.</summary>
        public void SetBackgroundContentProvider(object contentProvider)
        {
        }

        /// <summary>Takes the handler of the surface's touches: here an Action(finger id, phase, x, y).</summary>
        public void SetBackgroundManipulationHandler(object manipulationHandler)
        {
            if (manipulationHandler != null && !(manipulationHandler is Action<int, int, double, double>))
            {
                throw new ArgumentException("The manipulation handler must be an Action<int, int, double, double>.");
            }
            m_manipulationHandler = manipulationHandler;
        }

        /// <summary>
        /// Host hook: a finger touches the surface (phase 0 down, 1 move, 2 up; x, y in physical pixels from the
        /// top left). Returns false when no manipulation handler is set yet, so the touch goes nowhere.
        /// </summary>
        public bool Touch(int fingerId, int phase, double x, double y)
        {
            var handler = (Action<int, int, double, double>)m_manipulationHandler;
            if (handler == null)
            {
                return false;
            }
            handler(fingerId, phase, x, y);
            return true;
        }
    }

    public class Page : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    /// <summary>
    /// Navigates between pages by the address of their XAML. Navigation runs on the UI thread's
    /// dispatcher, as on the phone: Navigate and GoBack queue it and return.
    /// </summary>
    public class Frame : ContentControl
    {
        internal readonly List<JournalEntry> m_backStack = new List<JournalEntry>();

        public Uri Source { get; private set; }

        public bool CanGoBack
        {
            get { return m_backStack.Count > 0; }
        }

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Dispatcher.BeginInvoke(delegate
            {
                Page page;
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception e)
                {
                    var failed = new NavigationFailedEventArgs(source, e);
                    if (NavigationFailed != null)
                    {
                        NavigationFailed(this, failed);
                    }
                    if (!failed.Handled)
                    {
                        throw;
                    }
                    return;
                }
                Show(page, source, NavigationMode.New);
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("There is no entry in the back stack to go back to.");
            }
            Dispatcher.BeginInvoke(delegate
            {
                if (m_backStack.Count > 0)
                {
                    JournalEntry entry = m_backStack[m_backStack.Count - 1];
                    m_backStack.RemoveAt(m_backStack.Count - 1);
                    Show(entry.m_page, entry.Source, NavigationMode.Back);
                }
            });
        }

        private void Show(Page page, Uri source, NavigationMode mode)
        {
            var e = new NavigationEventArgs(page, source, mode);
            var old = Content as Page;
            if (old != null)
            {
                old.RaiseNavigatedFrom(e);
                if (mode == NavigationMode.New)
                {
                    m_backStack.Add(new JournalEntry(Source, old));
                }
            }
            Content = page;
            Source = source;
            page.NavigationContext = new NavigationContext(source);
            if (Navigated != null)
            {
                Navigated(this, e);
            }
            page.RaiseNavigatedTo(e);
        }

        private static Page CreatePage(Uri source)
        {
            string className = XamlLoader.ReadClassName(XamlLoader.ReadXaml(source));
            if (className == null)
            {
                throw new InvalidOperationException("The XAML at " + source + " names no x:Class.");
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            if (type == null || !typeof(Page).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("No page class " + className + " for " + source + ".");
            }
            try
            {
                return (Page)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }
}

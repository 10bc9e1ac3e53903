// Stand-in for Silverlight's System.Windows core: Application (with LoadComponent for a page's or the
// app's XAML, its host's screen, and its lifetime services), the element base classes with their Loaded
// event, application services, and the namespaces the phone pages import.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        private Visibility m_visibility;

        public Visibility Visibility
        {
            get { return m_visibility; }
            set
            {
                if (m_visibility != value)
                {
                    m_visibility = value;
                    OnVisibilityChanged();
                }
            }
        }

        internal virtual void OnVisibilityChanged()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private Dictionary<string, object> m_names;
        internal FrameworkElement m_nameScope;

        public string Name { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Host hook: raises Loaded on this element and then on the elements inside it (a panel's children,
        /// a control's content), as the platform does once the element joins the shown tree.
        /// </summary>
        public void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
            var panel = this as Panel;
            var content = this is ContentControl ? ((ContentControl)this).Content
                : this is UserControl ? ((UserControl)this).Content : null;
            IEnumerable<UIElement> inside = panel != null ? panel.Children.ToArray() : new[] { content as UIElement };
            foreach (UIElement element in inside)
            {
                var framework = element as FrameworkElement;
                if (framework != null)
                {
                    framework.RaiseLoaded();
                }
            }
        }

        /// <summary>Finds an element named in the XAML that was loaded into this element's name scope.</summary>
        public object FindName(string name)
        {
            FrameworkElement scope = m_nameScope ?? this;
            object found;
            if (scope.m_names != null && scope.m_names.TryGetValue(name, out found))
            {
                return found;
            }
            return null;
        }

        internal void RegisterName(string name, object element)
        {
            if (m_names == null)
            {
                m_names = new Dictionary<string, object>();
            }
            if (m_names.ContainsKey(name))
            {
                throw new ArgumentException("The name '" + name + "' is already used in this XAML.");
            }
            m_names[name] = element;
        }
    }

    public class ApplicationServiceContext
    {
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    /// <summary>The application's resources by their x:Key.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class Application
    {
        private readonly SilverlightHost m_host = new SilverlightHost();
        private readonly ResourceDictionary m_resources = new ResourceDictionary();
        private readonly List<object> m_lifetimeObjects = new List<object>();
        private readonly List<IApplicationService> m_started = new List<IApplicationService>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host
        {
            get { return m_host; }
        }

        public ResourceDictionary Resources
        {
            get { return m_resources; }
        }

        /// <summary>The services and objects that live as long as the app (App.xaml's ApplicationLifetimeObjects).</summary>
        public IList ApplicationLifetimeObjects
        {
            get { return m_lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Reads the XAML at the given address ("/Assembly;component/path.xaml" or "/path.xaml"), builds its
        /// elements into the component, registers their names and hooks the handlers it names. For the app's
        /// own XAML it then starts the lifetime services it lists, as the platform does when the app starts.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, XamlLoader.ReadXaml(resourceLocator));
            var application = component as Application;
            if (application != null)
            {
                application.StartServices();
            }
        }

        /// <summary>
        /// Host hook: reports an exception that nothing caught to the app's UnhandledException handlers.
        /// Returns whether a handler marked it handled; when not, the platform ends the app.
        /// </summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            Application application = Current;
            var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            if (application != null && application.UnhandledException != null)
            {
                application.UnhandledException(application, e);
            }
            return e.Handled;
        }

        private void StartServices()
        {
            foreach (object item in m_lifetimeObjects.ToArray())
            {
                var service = item as IApplicationService;
                if (service != null && !m_started.Contains(service))
                {
                    m_started.Add(service);
                    service.StartService(new ApplicationServiceContext());
                }
            }
        }

        /// <summary>Stops the started lifetime services, last started first, as the platform does when the app ends.</summary>
        internal void StopServices()
        {
            for (int i = m_started.Count - 1; i >= 0; i--)
            {
                m_started[i].StopService();
            }
            m_started.Clear();
        }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The app's host on the phone: its screen and its settings.</summary>
    public sealed class SilverlightHost
    {
        private readonly Content m_content = new Content();
        private readonly Settings m_settings = new Settings();

        internal SilverlightHost()
        {
        }

        public Content Content
        {
            get { return m_content; }
        }

        public Settings Settings
        {
            get { return m_settings; }
        }
    }

    /// <summary>
    /// The app's screen: its size in logical pixels, always given upright (portrait), and the scale factor
    /// in percent from logical to physical pixels (a WP8 720p screen: 480x800 at 150).
    /// </summary>
    public sealed class Content
    {
        internal Content()
        {
        }

        public double ActualWidth
        {
            get { return 480; }
        }

        public double ActualHeight
        {
            get { return 800; }
        }

        public int ScaleFactor
        {
            get { return 150; }
        }
    }

    public sealed class Settings
    {
        internal Settings()
        {
        }

        /// <summary>Whether the frame-rate counters are drawn over the app; nothing is drawn here.</summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Ink
{
    // Imported by the phone pages; nothing in it is called.
    internal static class NamespaceAnchor
    {
    }
}

namespace System.Windows.Media.Animation
{
    // Imported by the phone pages; nothing in it is called.
    internal static class NamespaceAnchor
    {
    }
}

namespace System.Windows.Resources
{
    // Imported by the plug-in; nothing in it is called.
    internal static class NamespaceAnchor
    {
    }
}

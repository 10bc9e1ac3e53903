// Stand-in for Silverlight's System.Windows core: Application (with LoadComponent for a page's XAML),
// the element base classes, application services, and the namespaces the phone pages import.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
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
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private Dictionary<string, object> m_names;
        internal FrameworkElement m_nameScope;

        public string Name { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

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

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        /// <summary>
        /// Reads the XAML at the given address ("/Assembly;component/path.xaml" or "/path.xaml"), builds its
        /// elements into the component, registers their names and hooks the handlers it names.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, XamlLoader.ReadXaml(resourceLocator));
        }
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

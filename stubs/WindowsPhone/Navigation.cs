// Stand-in for Silverlight's System.Windows.Navigation: navigation events, modes, the query string of
// a page's address, and back stack entries.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    /// <summary>The query string of the address a page was navigated to, its values decoded.</summary>
    public sealed class NavigationContext
    {
        private readonly Dictionary<string, string> m_query = new Dictionary<string, string>();

        internal NavigationContext(Uri source)
        {
            string text = source.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
            {
                return;
            }
            int end = text.IndexOf('#', start);
            string query = end < 0 ? text.Substring(start + 1) : text.Substring(start + 1, end - start - 1);
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                m_query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }

        public IDictionary<string, string> QueryString
        {
            get { return m_query; }
        }
    }

    public sealed class JournalEntry
    {
        /// <summary>
        /// Unlike the public JournalEntry, which exposes only Source, this stub also holds a page
        /// alongside the address.
        /// </summary>
        internal readonly Page m_page;

        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            m_page = page;
        }

        public Uri Source { get; private set; }
    }
}

// Stand-in for Microsoft.Phone.Tasks, the launchers that leave the app for the store or the browser: each
// Show is printed and recorded in LaunchedTasks.Log.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications = 1,
        Music = 2
    }

    /// <summary>Stand-in addition, for the host and tests: what each launcher was asked to show, oldest first.</summary>
    public static class LaunchedTasks
    {
        public static readonly List<string> Log = new List<string>();

        internal static void Add(string entry)
        {
            lock (Log)
            {
                Log.Add(entry);
            }
            Console.WriteLine("[Tasks] " + entry);
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            LaunchedTasks.Add("MarketplaceReviewTask: the store's review page for this app");
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public MarketplaceDetailTask()
        {
            ContentType = MarketplaceContentType.Applications;
        }

        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            LaunchedTasks.Add("MarketplaceDetailTask: this app (" + ContentType + ")");
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            if (Uri == null)
            {
                throw new InvalidOperationException("WebBrowserTask.Uri must be set before Show.");
            }
            LaunchedTasks.Add("WebBrowserTask: " + Uri.OriginalString);
        }
    }
}

// Stand-in for Microsoft.Phone.Shell: the app's start-screen tile (whose Count is the badge) and the system
// tray's progress indicator; what they show is printed and kept. A page's tray visibility (the attached
// SystemTray.IsVisible) is kept with the page.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public int? Count { get; set; }

        public Uri BackgroundImage { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public string WideBackContent { get; set; }

        public Uri BackBackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly ShellTile ms_appTile = new ShellTile();
        private readonly FlipTileData m_shown = new FlipTileData();

        private ShellTile()
        {
        }

        /// <summary>The app's tiles; the first is the app's own tile, present whether pinned or not.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return new[] { ms_appTile }; }
        }

        /// <summary>Stand-in addition: what the tile shows now (every field merged from the updates so far).</summary>
        public FlipTileData Shown
        {
            get { return m_shown; }
        }

        /// <summary>
        /// Changes what the tile shows: a field left null stays as it was, an empty text or image clears it,
        /// and a Count of 0 clears the count.
        /// </summary>
        public void Update(ShellTileData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            m_shown.Title = Merge(m_shown.Title, data.Title);
            var flip = data as FlipTileData;
            if (flip != null)
            {
                Apply(flip.Count, flip.BackgroundImage, flip.BackTitle, flip.BackContent, flip.WideBackContent, flip.BackBackgroundImage);
            }
            Console.WriteLine("[Tile] title=" + m_shown.Title + " count=" + (m_shown.Count ?? 0) + " back=" + m_shown.BackTitle + " | " + m_shown.BackContent);
        }

        private void Apply(int? count, Uri image, string backTitle, string backContent, string wideBackContent, Uri backImage)
        {
            if (count.HasValue)
            {
                m_shown.Count = count.Value == 0 ? (int?)null : count.Value;
            }
            m_shown.BackgroundImage = Merge(m_shown.BackgroundImage, image);
            m_shown.BackTitle = Merge(m_shown.BackTitle, backTitle);
            m_shown.BackContent = Merge(m_shown.BackContent, backContent);
            m_shown.WideBackContent = Merge(m_shown.WideBackContent, wideBackContent);
            m_shown.BackBackgroundImage = Merge(m_shown.BackBackgroundImage, backImage);
        }

        private static string Merge(string current, string update)
        {
            return update == null ? current : (update.Length == 0 ? null : update);
        }

        private static Uri Merge(Uri current, Uri update)
        {
            return update == null ? current : (update.OriginalString.Length == 0 ? null : update);
        }
    }

    public class ProgressIndicator : DependencyObject
    {
        private bool m_visible;

        public bool IsIndeterminate { get; set; }

        public string Text { get; set; }

        public bool IsVisible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    if (SystemTray.ProgressIndicator == this)
                    {
                        Console.WriteLine("[SystemTray] Progress indicator " + (value ? "shown" + (string.IsNullOrEmpty(Text) ? "" : ": " + Text) : "hidden") + ".");
                    }
                }
            }
        }
    }

    public static class SystemTray
    {
        private static readonly ConditionalWeakTable<DependencyObject, object> ms_pageVisible = new ConditionalWeakTable<DependencyObject, object>();

        public static bool IsVisible { get; set; }

        /// <summary>The attached IsVisible of a page: whether the tray shows over it (true unless its XAML says otherwise).</summary>
        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            ms_pageVisible.AddOrUpdate(element, isVisible);
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            object visible;
            return !ms_pageVisible.TryGetValue(element, out visible) || (bool)visible;
        }

        /// <summary>The indicator shown in the tray of the current page.</summary>
        public static ProgressIndicator ProgressIndicator { get; set; }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.UI;

namespace UglyCastle
{
    // The part of the page that the build generates from MainPage_WP8.xaml.
    public partial class MainPage_WP8
    {
        internal DrawingSurfaceBackgroundGrid DrawingSurfaceBackground;
        internal AdControl BannerAd;
        internal Grid StartupStuff;
        internal Image StartupImage;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/UglyCastle;component/MainPage_WP8.xaml", UriKind.Relative));
            this.DrawingSurfaceBackground = (DrawingSurfaceBackgroundGrid)this.FindName("DrawingSurfaceBackground");
            this.BannerAd = (AdControl)this.FindName("BannerAd");
            this.StartupStuff = (Grid)this.FindName("StartupStuff");
            this.StartupImage = (Image)this.FindName("StartupImage");
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace ValsaVia.Pages
{
    // The part of the page that the build generates from WebViewPage.xaml.
    public partial class WebViewPage
    {
        internal Grid LayoutRoot;
        internal Grid ContentPanel;
        internal WebBrowser webBrowser1;

        public void InitializeComponent()
        {
            Application.LoadComponent( this, new Uri( "/ValsaVia;component/Pages/WebViewPage.xaml", UriKind.Relative ) );
            this.LayoutRoot = (Grid)this.FindName( "LayoutRoot" );
            this.ContentPanel = (Grid)this.FindName( "ContentPanel" );
            this.webBrowser1 = (WebBrowser)this.FindName( "webBrowser1" );
        }
    }
}

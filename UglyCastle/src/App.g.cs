using System;
using System.Windows;

namespace UglyCastle
{
    // The part of the app that the build generates from App.xaml.
    public partial class App
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/UglyCastle;component/App.xaml", UriKind.Relative));
        }
    }
}

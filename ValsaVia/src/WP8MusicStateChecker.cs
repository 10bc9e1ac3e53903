/*
 * Keeps XNA media events flowing in a phone application: once started as an application service,
 * it calls FrameworkDispatcher.Update on a dispatcher timer. Each MediaPlayer state change is
 * passed through WindowsPlugin.RunOnAppThread to the bridge singleton, but only when one exists.
 * Stopping the service halts the timer and leaves the event subscription in place.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Windows.ApplicationModel;
namespace ValsaVia
{
    public sealed class WP8MusicStateChecker : IApplicationService
    {
        private DispatcherTimer frameworkDispatcherTimer;
        public WP8MusicStateChecker()
        {
            this.frameworkDispatcherTimer = new DispatcherTimer();
            // A tick is 100 ns, so 333333 ticks is about 33.3 ms, or roughly 30 updates per
            // second.
            this.frameworkDispatcherTimer.Interval = TimeSpan.FromTicks(333333L);
            this.frameworkDispatcherTimer.Tick += this.FrameworkDispatcherTimer_Tick;
            Microsoft.Xna.Framework.Media.MediaPlayer.MediaStateChanged += this.OnMusicStateChanged;
        }
        private void FrameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }
        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            frameworkDispatcherTimer.Start();
        }
        void IApplicationService.StopService()
        {
            this.frameworkDispatcherTimer.Stop();
        }
        private void OnMusicStateChanged(object sender, EventArgs e)
        {
            WindowsPlugin.RunOnAppThread(
                delegate ()
                {
                    // Checking Exists first means that no bridge call is made when no instance has
                    // been set up.
                    if (AutoCreatedSingleton<JALVANEXMetroBridge>.Exists())
                    {
                        AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.OnMusicStateChanged();
                    }
                }
            );
        }
    }
}

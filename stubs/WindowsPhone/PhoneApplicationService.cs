// Stand-in for Microsoft.Phone.Shell's PhoneApplicationService: the app's lifetime events (launched,
// sent to the background and back, closed), which the host raises, and its idle detection setting.
using System;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    /// <summary>Listed in App.xaml's ApplicationLifetimeObjects; the one created last is Current.</summary>
    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>Whether the phone may lock its screen while the user does not touch it.</summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
        }

        void IApplicationService.StopService()
        {
        }

        /// <summary>Host hook: the app is launched (from Start or its tile), once, after the app object is built.</summary>
        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        /// <summary>Host hook: the app is sent to the background (Start pressed, a task launched).</summary>
        public void RaiseDeactivated()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }

        /// <summary>Host hook: the app comes back to the foreground after RaiseDeactivated.</summary>
        public void RaiseActivated()
        {
            if (Activated != null)
            {
                Activated(this, new ActivatedEventArgs());
            }
        }

        /// <summary>
        /// Host hook: the app closes (Back on its first page). Raises Closing, then stops the app's lifetime
        /// services, as the platform does when the app ends.
        /// </summary>
        public void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
            if (Application.Current != null)
            {
                Application.Current.StopServices();
            }
        }
    }
}

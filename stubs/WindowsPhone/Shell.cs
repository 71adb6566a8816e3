// Stand-in for Microsoft.Phone.Shell and Microsoft.Phone.Tasks of the Windows Phone 8 SDK: the
// lifecycle service, the tray's progress indicator and the connection settings task, as far as the
// app uses them; the phone that stands behind them is the Phone class.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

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

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void OnActivated()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void OnDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void OnClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class ProgressIndicator
    {
        public bool IsIndeterminate { get; set; }

        public bool IsVisible { get; set; }
    }

    public static class SystemTray
    {
        /// <summary>
        /// The progress indicator of the page that the root frame shows.
        /// </summary>
        public static ProgressIndicator ProgressIndicator
        {
            get
            {
                var frame = Application.Current.RootVisual as ContentControl;
                return (frame?.Content as PhoneApplicationPage)?.TrayProgressIndicator;
            }
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            ((PhoneApplicationPage)element).TrayVisible = isVisible;
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            ((PhoneApplicationPage)element).TrayProgressIndicator = progressIndicator;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType
    {
        WiFi
    }

    public class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        /// <summary>
        /// Leaves the app for the phone's connection settings of that type.
        /// </summary>
        public void Show()
        {
            Shell.Phone.Current.Leave(ConnectionSettingsType.ToString());
        }
    }
}

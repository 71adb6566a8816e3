// Part of the stand-in for the Windows Phone 8 SDK: the phone itself, the host of the app. It
// launches the app, runs its UI thread, raises its lifecycle events, delivers touches, sets the IMS
// connector stand-in's conditions, and gives the screen as text. The start program and the tests
// use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using RPCLibrary;

namespace Microsoft.Phone.Shell
{
    public sealed class Phone
    {
        private const int QuietMilliseconds = 200;

        private readonly Dispatcher dispatcher = new Dispatcher();
        private readonly IMSPhoneConnector connector = IMSPhoneConnector.instance();
        private bool inBackground;
        private string settingsScreen;

        public Phone()
        {
            Current = this;
            // The app's background workers get a thread at once, as on the phone, even while the
            // RPC server holds one for as long as it runs.
            ThreadPool.GetMinThreads(out int workers, out int completionPorts);
            ThreadPool.SetMinThreads(Math.Max(workers, 8), completionPorts);
        }

        public static Phone Current { get; private set; }

        /// <summary>
        /// True once the app has been closed.
        /// </summary>
        public bool Closed { get; private set; }

        internal PhoneApplicationFrame Frame { get; set; }

        /// <summary>
        /// Creates the app, raises Launching and navigates its root frame to the start page.
        /// </summary>
        public string Launch(Func<Application> createApp)
        {
            return Run(() =>
            {
                createApp();
                PhoneApplicationService.Current.OnLaunching();
                Frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return null;
            });
        }

        /// <summary>
        /// Carries out one command of the phone's user and gives what it says, then the screen.
        /// </summary>
        public string Command(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.FirstOrDefault() ?? "";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "":
                    return Run(() => null);
                case "tap":
                    return Run(() => Tap(rest));
                case "swipe":
                    return Run(() => Swipe(rest));
                case "network":
                    return Run(() => Network(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                case "wifi" when rest == "on" || rest == "off":
                    return Run(() => { connector.WiFiOn = rest == "on"; return null; });
                case "ims" when rest == "up" || rest == "down":
                    return Run(() => { connector.Answering = rest == "up"; return null; });
                case "deactivate":
                    return Run(() => Leave(null));
                case "activate":
                    return Run(Activate);
                case "close":
                    return Run(Close);
                default:
                    return "Unknown command: " + line + "\n" + Screen();
            }
        }

        /// <summary>
        /// Leaves the app for the named settings screen, or for the background; the app is
        /// deactivated.
        /// </summary>
        internal string Leave(string screen)
        {
            if (!inBackground)
            {
                inBackground = true;
                settingsScreen = screen;
                dispatcher.BeginInvoke(PhoneApplicationService.Current.OnDeactivated);
            }
            return null;
        }

        private string Activate()
        {
            if (inBackground)
            {
                inBackground = false;
                PhoneApplicationService.Current.OnActivated();
            }
            return null;
        }

        private string Close()
        {
            if (!inBackground)
                PhoneApplicationService.Current.OnClosing();
            Closed = true;
            return null;
        }

        private string Network(string[] words)
        {
            WiFiCallingErrorState error = WiFiCallingErrorState.Unknown;
            if (words.Length == 0 || words.Length > 2 || !Enum.TryParse(words[0], true, out WiFiCallingState state)
                || (words.Length == 2 && !Enum.TryParse(words[1], true, out error)))
                return "Unknown network state: " + string.Join(" ", words);
            connector.SetNetwork(state, error);
            return null;
        }

        private string Tap(string target)
        {
            if (inBackground)
                return "The app is not shown: " + target;
            var (element, _, enabled) = Shown().FirstOrDefault(shown => ((FrameworkElement)shown.Element).Name == target || TextOf(shown.Element) == target);
            if (element == null)
                return "Nothing to tap: " + target;
            if (!enabled)
                return "Disabled: " + target;
            element.Touch();
            return null;
        }

        private string Swipe(string header)
        {
            var pivot = Shown().Select(shown => shown.Element).OfType<Pivot>().FirstOrDefault();
            var item = pivot?.Items.OfType<PivotItem>().FirstOrDefault(pivotItem => (pivotItem.Header as string) == header);
            if (item == null)
                return "No pivot item to swipe to: " + header;
            pivot.SelectedItem = item;
            return null;
        }

        /// <summary>
        /// Runs the action on the UI thread, then the UI thread until it is quiet.
        /// </summary>
        private string Run(Func<string> action)
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));
            Dispatcher.Current = dispatcher;
            string said = null;
            try
            {
                dispatcher.BeginInvoke(() => said = action());
                dispatcher.RunUntilQuiet(QuietMilliseconds);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
            return (said == null ? "" : said + "\n") + Screen();
        }

        /// <summary>
        /// Every visible element of the page shown, with its depth and whether it takes touches.
        /// </summary>
        private IEnumerable<(UIElement Element, int Depth, bool Enabled)> Shown()
        {
            return Frame?.Content is UIElement page && !inBackground && !Closed
                ? Shown(page, 0, true)
                : Enumerable.Empty<(UIElement, int, bool)>();
        }

        private static IEnumerable<(UIElement Element, int Depth, bool Enabled)> Shown(UIElement element, int depth, bool enabled)
        {
            if (element.Visibility == Visibility.Collapsed)
                return Enumerable.Empty<(UIElement, int, bool)>();
            enabled &= !(element is Control control) || control.IsEnabled;
            return new[] { (element, depth, enabled) }
                .Concat(VisualTree.Children(element, false).SelectMany(child => Shown(child, depth + 1, enabled)));
        }

        private static string TextOf(UIElement element)
        {
            switch (element)
            {
                case TextBlock text:
                    return text.Text;
                case ToggleSwitch toggle:
                    return toggle.Header as string;
                case PivotItem item:
                    return item.Header as string;
                case Pivot pivot:
                    return pivot.Title as string;
                case ContentControl control:
                    return control.Content as string;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The screen as text: one line an element, indented by depth.
        /// </summary>
        public string Screen()
        {
            if (Closed)
                return "(closed)";
            if (inBackground)
                return settingsScreen == null
                    ? "(the app is in the background)"
                    : "Settings: " + settingsScreen + "\n  Wi-Fi " + (connector.WiFiOn ? "on" : "off");
            var screen = new StringBuilder();
            if (Frame?.Content is PhoneApplicationPage page && page.TrayVisible && page.TrayProgressIndicator?.IsVisible == true)
                screen.AppendLine("[progress]");
            foreach (var (element, depth, enabled) in Shown())
            {
                var line = new StringBuilder(new string(' ', 2 * depth) + element.GetType().Name);
                string name = ((FrameworkElement)element).Name;
                string text = TextOf(element);
                if (name != null)
                    line.Append(" " + name);
                if (text != null)
                    line.Append(" \"" + text + "\"");
                if (element is Pivot pivot)
                    line.Append(" " + string.Join(" ", pivot.Items.OfType<PivotItem>().Select(item => item == pivot.SelectedItem ? "[" + item.Header + "]" : item.Header)));
                if (element is ToggleSwitch toggle)
                    line.Append(toggle.IsChecked == true ? " on" : " off");
                if (element is RadioButton radio)
                    line.Append(radio.IsChecked == true ? " checked" : " unchecked");
                if (element is Rectangle rectangle && rectangle.Fill is SolidColorBrush brush)
                    line.Append(" " + brush.Color);
                if (!enabled)
                    line.Append(" disabled");
                screen.AppendLine(line.ToString());
            }
            return screen.ToString().TrimEnd('\n');
        }
    }
}

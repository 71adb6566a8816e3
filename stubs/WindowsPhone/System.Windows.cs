// Stand-in for System.Windows of the Windows Phone 8 SDK (Silverlight for Windows Phone): only the
// members that the app's files and XAML use, with no rendering, layout, styles or animation.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private readonly Dispatcher dispatcher = Dispatcher.Current;

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public double Opacity { get; set; } = 1;

        public event EventHandler<Input.ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<Input.GestureEventArgs> Tap;

        internal void Touch()
        {
            ManipulationStarted?.Invoke(this, new Input.ManipulationStartedEventArgs());
            Tap?.Invoke(this, new Input.GestureEventArgs());
            OnTapped();
        }

        internal virtual void OnTapped()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }

        public DependencyObject Parent { get; internal set; }

        public object FindName(string name)
        {
            names.TryGetValue(name, out object element);
            return element;
        }

        internal void RegisterName(string name, object element)
        {
            names[name] = element;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }

        internal bool OnUnhandledException()
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread's queue: whatever thread the phone runs it on takes the queued work in order.
    /// </summary>
    public class Dispatcher
    {
        internal static Dispatcher Current;

        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// This returns nothing, while the phone's Dispatcher.BeginInvoke returns a
        /// DispatcherOperation for the queued call.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Runs the queued work on the calling thread until nothing has been queued for a while;
        /// an exception goes to Application.UnhandledException and on unless that handles it.
        /// </summary>
        internal void RunUntilQuiet(int quietMilliseconds)
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0 && !Monitor.Wait(queue, quietMilliseconds))
                        return;
                    if (queue.Count == 0)
                        continue;
                    next = queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception) when (Application.Current != null && Application.Current.OnUnhandledException())
                {
                }
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}

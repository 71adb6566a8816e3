// Stand-in for the controls of the Windows Phone 8 SDK (System.Windows.Controls, Microsoft.Phone.Controls)
// and of its toolkit (ToggleSwitch): only the members that the app's files and XAML use, with no
// rendering, layout or templates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void OnTapped()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class RadioButton : ContentControl
    {
        private bool? isChecked = false;

        public string GroupName { get; set; }

        /// <summary>
        /// Becoming checked unchecks the other buttons of the group on the page, then raises Checked.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (value != true)
                    return;
                // The group here is every radio button anywhere under the topmost parent whose
                // GroupName is equal, with two null names counting as equal, and those buttons are
                // cleared without an Unchecked event; on the phone, buttons with no GroupName are
                // grouped only with those that share their parent, and each cleared button raises
                // Unchecked.
                UIElement page = this;
                while (page is FrameworkElement element && element.Parent is UIElement parent)
                    page = parent;
                foreach (RadioButton other in VisualTree.All(page).OfType<RadioButton>())
                    if (other != this && other.GroupName == GroupName)
                        other.isChecked = false;
                Checked?.Invoke(this, new RoutedEventArgs());
            }
        }

        public event RoutedEventHandler Checked;

        internal override void OnTapped()
        {
            IsChecked = true;
        }
    }

    internal static class VisualTree
    {
        /// <summary>
        /// The elements inside one element; of a pivot, all its items or only the one shown.
        /// </summary>
        internal static IEnumerable<UIElement> Children(UIElement element, bool all)
        {
            if (element is Panel panel)
                return panel.Children;
            if (element is Microsoft.Phone.Controls.Pivot pivot)
                return (all ? pivot.Items : new List<object> { pivot.SelectedItem }).OfType<UIElement>();
            if (element is ContentControl control && control.Content is UIElement content)
                return new[] { content };
            return Enumerable.Empty<UIElement>();
        }

        internal static IEnumerable<UIElement> All(UIElement element)
        {
            return new[] { element }.Concat(Children(element, true).SelectMany(All));
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        internal bool TrayVisible;

        internal ProgressIndicator TrayProgressIndicator;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public PhoneApplicationFrame()
        {
            Shell.Phone.Current?.Frame = this;
        }

        public UriMapperBase UriMapper { get; set; }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Maps the URI, creates the class that the target XAML's x:Class names and shows it; a
        /// failure goes to NavigationFailed and on unless that handles it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            try
            {
                // Here the whole navigation, from creating the page through OnNavigatedTo and
                // Navigated, finishes before Navigate returns, whereas the phone's frame only
                // starts it and delivers the page asynchronously.
                Uri target = UriMapper == null ? source : UriMapper.MapUri(source);
                var page = (PhoneApplicationPage)Activator.CreateInstance(Xaml.ClassOf(target));
                Content = page;
                var args = new NavigationEventArgs();
                page.OnNavigatedTo(args);
                Navigated?.Invoke(this, args);
                return true;
            }
            catch (Exception)
            {
                var args = new NavigationFailedEventArgs();
                NavigationFailed?.Invoke(this, args);
                if (!args.Handled)
                    throw;
                return false;
            }
        }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item)
        {
            Item = item;
        }

        public PivotItem Item { get; }
    }

    public class Pivot : Control
    {
        private object selectedItem;

        public object Title { get; set; }

        public List<object> Items { get; } = new List<object>();

        /// <summary>
        /// The item shown, the first until another is brought in; bringing one in raises
        /// LoadedPivotItem.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return selectedItem ?? Items.FirstOrDefault();
            }

            set
            {
                if (value == SelectedItem)
                    return;
                selectedItem = value;
                LoadedPivotItem?.Invoke(this, new PivotItemEventArgs((PivotItem)value));
            }
        }

        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        private bool? isChecked = false;

        public object Header { get; set; }

        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                if (isChecked == value)
                    return;
                // A null value raises Unchecked in this stub, while the toolkit's ToggleSwitch
                // raises its Indeterminate event for null.
                isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        internal override void OnTapped()
        {
            IsChecked = IsChecked != true;
        }
    }
}

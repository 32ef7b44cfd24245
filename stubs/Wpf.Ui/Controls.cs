// Stand-in for the Wpf.Ui controls library (no registry serves it): a plain window and a plain
// navigation view, a list of page entries beside the page shown, so that the windows open.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    public delegate void TypedEventHandler<TSender, TArgs>(TSender sender, TArgs args);

    public class FluentWindow : Window
    {
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        public object Page { get; init; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// An entry of the navigation view that opens a page of the given type.
    /// </summary>
    public class NavigationViewItem : ListBoxItem
    {
        public Type TargetPageType { get; set; }
    }

    public class NavigationView : DockPanel
    {
        private readonly ListBox menu = new() { MinWidth = 160 };
        private readonly ContentControl page = new() { Margin = new Thickness(12) };

        public NavigationView()
        {
            SetDock(menu, Dock.Left);
            Children.Add(menu);
            Children.Add(new ScrollViewer { Content = page });
            menu.SelectionChanged += (s, e) =>
            {
                if (menu.SelectedItem is NavigationViewItem item && page.Content?.GetType() != item.TargetPageType)
                {
                    Navigate(item.TargetPageType, null);
                }
            };
        }

        public IList MenuItems => menu.Items;

        public event TypedEventHandler<NavigationView, NavigatingCancelEventArgs> Navigating;

        public bool Navigate(Type pageType, object dataContext)
        {
            var newPage = Activator.CreateInstance(pageType);
            if (dataContext != null && newPage is FrameworkElement element)
            {
                element.DataContext = dataContext;
            }

            var args = new NavigatingCancelEventArgs { Page = newPage };
            Navigating?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }

            page.Content = newPage;
            menu.SelectedItem = menu.Items.OfType<NavigationViewItem>().FirstOrDefault(i => i.TargetPageType == pageType);
            return true;
        }
    }
}

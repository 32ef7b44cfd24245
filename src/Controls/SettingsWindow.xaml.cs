/*
 * Settings window that opens on the general page once its navigation view has loaded, and hands
 * each navigated page the window's own DataContext so all pages bind to the same object.
 */
using System.Windows;
using Wpf.Ui.Controls;
using ColorStatusExecutableAction.Controls.Settings;

namespace ColorStatusExecutableAction.Controls;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : FluentWindow
{
    public SettingsWindow()
    {
        InitializeComponent();

        NavigationView.Loaded += (s, e) => NavigationView.Navigate(typeof(GeneralSettingsPage), null);
    }

    private void Navigating(NavigationView sender, NavigatingCancelEventArgs args) =>
        ((FrameworkElement)args.Page).DataContext = DataContext;
}

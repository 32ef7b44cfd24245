/*
 * Main window that restores its last state, position and size from LocalSettings and writes them
 * back when it closes. The constructor does not restore anything; restoring happens only when a
 * caller invokes LoadSettings. Saving needs no call, because the Closing handler stores and saves
 * on every close. It also drops a button's context menu below the button, aligned to its right
 * edge.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ColorStatusExecutableAction.Config;
using Wpf.Ui.Controls;

namespace ColorStatusExecutableAction.Controls;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : FluentWindow
{
    public MainWindow()
    {
        InitializeComponent();

        Closing += OnClosing;
    }

    public void LoadSettings()
    {
        // A window saved as minimized reopens as Normal, so it does not start minimized.
        WindowState = LocalSettings.Default.WindowState == WindowState.Minimized ? WindowState.Normal : LocalSettings.Default.WindowState;
        // A position past the virtual screen's extent falls back to the setting's declared
        // default, converted with the invariant culture; for example, with a 1080-pixel-high
        // virtual screen a saved Top of 1500 is replaced.
        Top = LocalSettings.Default.WindowTop < SystemParameters.VirtualScreenHeight ?
                  LocalSettings.Default.WindowTop : Convert.ToDouble(LocalSettings.Default.Properties["WindowTop"]!.DefaultValue,
                                                                     System.Globalization.CultureInfo.InvariantCulture);
        Left = LocalSettings.Default.WindowLeft < SystemParameters.VirtualScreenWidth ?
                   LocalSettings.Default.WindowLeft : Convert.ToDouble(
                                                           LocalSettings.Default.Properties["WindowLeft"]!
                                                                           .DefaultValue,
                                                           System.Globalization.CultureInfo.InvariantCulture);

        // Non-positive sizes, such as an unset zero, leave the size from markup in place.
        if (LocalSettings.Default.WindowWidth > 0)
        {
            Width = LocalSettings.Default.WindowWidth;
        }

        if (LocalSettings.Default.WindowHeight > 0)
        {
            Height = LocalSettings.Default.WindowHeight;
        }
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // A maximized or minimized window saves its restore bounds, so that restoring down
        // returns to the normal size and place. A normal window records its rendered size
        // rather than the requested Width and Height.
        Rect bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, ActualWidth, ActualHeight) : RestoreBounds;
        LocalSettings.Default.WindowState   = WindowState;
        LocalSettings.Default.WindowTop     = bounds.Top;
        LocalSettings.Default.WindowLeft    = bounds.Left;
        LocalSettings.Default.WindowWidth   = bounds.Width;
        LocalSettings.Default.WindowHeight  = bounds.Height;
        LocalSettings.Default.Save();
    }

    /// <summary>
    /// Opens the button's context menu below it on press; marking the event handled keeps the
    /// default mouse handling from acting on the press.
    /// </summary>
    private void Button_Menu_PreviewMouseDown(object sender, RoutedEventArgs e)
    {
        FrameworkElement cm_button = (FrameworkElement)sender;

        ContextMenu menu = cm_button.ContextMenu;
        menu.PlacementTarget = cm_button;
        menu.Placement       = PlacementMode.Bottom;
        cm_button.ContextMenu.IsOpen = true;
        e.Handled            = true;
    }

    private void ContextMenu_Menu_Opened(object sender, RoutedEventArgs e)
    {
        ContextMenu cm = (ContextMenu)sender;
        FrameworkElement fe = (FrameworkElement)cm.PlacementTarget!;
        // Shifts the menu left so its right edge lines up with the button's; for example, a
        // 40-wide button and a 200-wide menu give an offset of -160.
        cm.HorizontalOffset = fe.ActualWidth - cm.ActualWidth;
    }
}

/*
 * The program's start: logging and the configuration, the licence check, then the main window with
 * its saved settings and the update check. It also opens the settings, the dialog that selects
 * actions and the on-screen selector of each watched area.
 */
using ColorStatusExecutableAction.Connectivity;
using ColorStatusExecutableAction.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Obvozo.Fundamental.DialogServices;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ColorStatusExecutableAction
{
    public partial class App : Application
    {
        public static AppConfiguration Configuration { get; } = AppConfiguration.Load(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));

        public static ApplicationBase ApplicationBase { get; } = new(LoggerFactory.Create(builder => builder.AddDebug()), typeof(App).Assembly);

        public static DialogServiceProvider DialogServices { get; } = new();

        /// <summary>
        /// A hash of the identifier Windows gives this installation, so it stays the same on every
        /// start; the machine name stands in where that identifier cannot be read.
        /// </summary>
        public static string DeviceId { get; } = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? Environment.MachineName)))[..32];

        private static UpdateManager updateManager;

        private static readonly Dictionary<Area, Window> areaSelectors = new();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            LicenseManager.VerifyLicense();

            var mainViewModel = new MainViewModel();
            var mainWindow = new MainWindow { DataContext = mainViewModel };
            MainWindow = mainWindow;
            mainWindow.LoadSettings();
            mainWindow.Show();
            Exit += (s, args) => mainViewModel.SaveSettings();

            updateManager = new UpdateManager(ApplicationBase.LoggerFactory, Configuration.Server + "/update.xml", DeviceId);
            updateManager.SetOwner(mainWindow);
            StartCheckForUpdates(true);
        }

        public static void StartCheckForUpdates(bool background) => updateManager.StartCheckForUpdates(background);

        public static void ShowSettings() =>
            new SettingsWindow { DataContext = Current.MainWindow.DataContext, Owner = Current.MainWindow }.Show();

        /// <summary>
        /// Lets the user tick actions, starting from the preset; returns null when the dialog is
        /// closed without OK.
        /// </summary>
        public static Task<ActionSelection> ShowActionSelectionDialog(string title, ActionSelection preset)
        {
            var selection = JsonSerializer.Deserialize<ActionSelection>(JsonSerializer.Serialize(preset ?? new ActionSelection()));
            var panel = new StackPanel { Margin = new Thickness(12) };
            var dialog = new Window { Title = title, Content = panel, Owner = Current.MainWindow, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            foreach (var property in typeof(ActionSelection).GetProperties())
            {
                var checkBox = new CheckBox { Content = property.Name, Margin = new Thickness(0, 0, 0, 6) };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(property.Name) { Source = selection });
                panel.Children.Add(checkBox);
            }

            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80 };
            ok.Click += (s, e) => dialog.DialogResult = true;
            panel.Children.Add(ok);

            return Task.FromResult(dialog.ShowDialog() == true ? selection : null);
        }

        /// <summary>
        /// Opens a see-through, framed window that the user drags and sizes over what the area
        /// watches; its place and size are bound to the area.
        /// </summary>
        public static void AddAreaSelector(Area area)
        {
            var selector = new Window
            {
                DataContext = area,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                BorderBrush = Brushes.Red,
                BorderThickness = new Thickness(Area.FrameThickness),
                Topmost = true,
                ShowInTaskbar = false,
            };
            foreach (var property in new[] { Window.LeftProperty, Window.TopProperty, FrameworkElement.WidthProperty, FrameworkElement.HeightProperty })
            {
                selector.SetBinding(property, new Binding(property.Name) { Mode = BindingMode.TwoWay });
            }

            selector.SetBinding(FrameworkElement.ToolTipProperty, nameof(Area.Title));
            selector.MouseLeftButtonDown += (s, e) => selector.DragMove();
            areaSelectors[area] = selector;
            selector.Show();
        }

        public static void RemoveAreaSelector(Area area)
        {
            if (areaSelectors.Remove(area, out var selector))
            {
                selector.Close();
            }
        }
    }
}

/*
 * Code-behind for the info settings page. Hyperlinks either open their target through the shell
 * or, on a mouse event, copy their first run's text to the clipboard. Clicking the software
 * information text spins every image on the page and briefly swaps the text. A button copies the
 * device identifier.
 */
using Obvozo.Fundamental.Wpf;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ColorStatusExecutableAction.Controls.Settings
{
    /// <summary>
    ///     Interaction logic for InfoSettingsPage.xaml
    /// </summary>
    public partial class InfoSettingsPage : UserControl
    {
        // The text as first shown, kept so that a click during the swap restores it and not the
        // swapped text.
        private string originalSoftwareInformationText;

        public InfoSettingsPage()
        {
            this.InitializeComponent();
        }

        private void NavigateHyperlink(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Absolute links open as given. Relative ones are resolved against the application's
            // assembly directory, so a plain file name opens the file beside the executable.
            // UseShellExecute lets the shell pick the handler for both URLs and files.
            var startInfo = new System.Diagnostics.ProcessStartInfo(e.Uri.IsAbsoluteUri ? e.Uri.AbsoluteUri : System.IO.Path.Combine(App.ApplicationBase.AssemblyInformation.Directory, e.Uri.OriginalString))
            {
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(startInfo);
            // Marks the navigation as handled so no other handler acts on it.
            e.Handled = true;
        }

        private void CopyHyperlink(object sender, MouseEventArgs e)
        {
            var hyperlink = (System.Windows.Documents.Hyperlink)sender;
            // Only the text of the first inline is copied, and only when that inline is a Run. A
            // hyperlink with other content or no inlines copies nothing.
            var run = hyperlink.Inlines.FirstOrDefault() as System.Windows.Documents.Run;
            string uriToCopy = run?.Text;

            if (!string.IsNullOrEmpty(uriToCopy))
            {
                System.Windows.Clipboard.SetText(uriToCopy);
            }
        }

        private async void Run_SoftwareInformation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var transform = new RotateTransform();

            // One shared transform is assigned to every Image found below this page, so a single
            // animation turns them all together around their centres.
            foreach (var child in Obvozo.Fundamental.Wpf.VisualTreeHelper.FindAllChildren<Image>(this))
            {
                child.Item1.RenderTransform = transform;
                child.Item1.RenderTransformOrigin = new Point(0.5, 0.5);
            }

            // Animates from 980 down to 0 degrees over three seconds, about two and three quarter
            // turns backwards.
            transform.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(980, 0, TimeSpan.FromSeconds(3)));

            var textBlock = (TextBlock)sender;
            var oldText = originalSoftwareInformationText ??= textBlock.Text;
            // ConfigureAwait(true) resumes on the UI thread, which changing the TextBlock
            // requires. The text changes once the spin ends and is restored three seconds later.
            await Task.Delay(3 * 1000).ConfigureAwait(true);
            textBlock.Text = "Cheers! (X.Y.)";
            await Task.Delay(3 * 1000).ConfigureAwait(true);
            textBlock.Text = oldText;
        }

        private void Button_CopyDeviceId_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(App.DeviceId);
        }
    }
}

/*
 * Code-behind for the notification settings page, which loads its XAML layout.
 */
using System.Windows.Controls;

namespace ColorStatusExecutableAction.Controls.Settings
{
    /// <summary>
    ///     Interaction logic for NotificationSettingsPage.xaml
    /// </summary>
    public partial class NotificationSettingsPage : UserControl
    {
        public NotificationSettingsPage()
        {
            this.InitializeComponent();

            // Pushes the text box's initial text into its bound source at once, before any user
            // edit.
            TextBox_OnMatchNumber.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}

/*
 * Code-behind for the miscellaneous settings page; it adds no logic beyond loading the page
 * defined in XAML.
 */
using System.Windows.Controls;

namespace ColorStatusExecutableAction.Controls.Settings
{
    /// <summary>
    ///     Interaction logic for MiscellaneousSettingsPage.xaml
    /// </summary>
    public partial class MiscellaneousSettingsPage : UserControl
    {
        public MiscellaneousSettingsPage()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Add-on settings page with no logic of its own beyond loading its markup.
 */
namespace ColorStatusExecutableAction.Controls.Settings
{
    using System.Windows.Controls;

    public partial class AddonSettingsPage : UserControl
    {
        public AddonSettingsPage() => this.InitializeComponent();
    }
}

/*
 * General settings page, the first page the settings window navigates to.
 */
using System.Windows.Controls;

namespace ColorStatusExecutableAction.Controls.Settings;

public partial class GeneralSettingsPage : UserControl
{
    public GeneralSettingsPage() => InitializeComponent();
}

/*
 * Area settings page with no logic of its own beyond loading its markup.
 */
using System.Windows.Controls;

namespace ColorStatusExecutableAction.Controls.Settings;

public partial class AreaSettingsPage : UserControl
{
    public AreaSettingsPage() => InitializeComponent();
}

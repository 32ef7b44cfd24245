/*
 * The main window's last state, place and size.
 */
using System.Configuration;
using System.Windows;

namespace ColorStatusExecutableAction.Config
{
    public sealed partial class LocalSettings
    {
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            get => (WindowState)this[nameof(WindowState)];
            set => this[nameof(WindowState)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowTop
        {
            get => (double)this[nameof(WindowTop)];
            set => this[nameof(WindowTop)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowLeft
        {
            get => (double)this[nameof(WindowLeft)];
            set => this[nameof(WindowLeft)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowWidth
        {
            get => (double)this[nameof(WindowWidth)];
            set => this[nameof(WindowWidth)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WindowHeight
        {
            get => (double)this[nameof(WindowHeight)];
            set => this[nameof(WindowHeight)] = value;
        }
    }
}

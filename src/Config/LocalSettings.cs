/*
 * The user's settings, saved per user by the settings provider of System.Configuration. The
 * window's place and size are in LocalSettings.Window.cs.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace ColorStatusExecutableAction.Config
{
    public sealed partial class LocalSettings : ApplicationSettingsBase
    {
        public static LocalSettings Default { get; } = (LocalSettings)Synchronized(new LocalSettings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string Areas
        {
            get => (string)this[nameof(Areas)];
            set => this[nameof(Areas)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OnMatchSavePath
        {
            get => (string)this[nameof(OnMatchSavePath)];
            set => this[nameof(OnMatchSavePath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("<ArrayOfString />")]
        public StringCollection OnMatchKillProcesses
        {
            get => (StringCollection)this[nameof(OnMatchKillProcesses)];
            set => this[nameof(OnMatchKillProcesses)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MoveWindowTitle
        {
            get => (string)this[nameof(MoveWindowTitle)];
            set => this[nameof(MoveWindowTitle)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int MoveWindowX
        {
            get => (int)this[nameof(MoveWindowX)];
            set => this[nameof(MoveWindowX)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int MoveWindowY
        {
            get => (int)this[nameof(MoveWindowY)];
            set => this[nameof(MoveWindowY)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MonitorProcessesEnabled
        {
            get => (bool)this[nameof(MonitorProcessesEnabled)];
            set => this[nameof(MonitorProcessesEnabled)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("<ArrayOfString />")]
        public StringCollection MonitorProcesses
        {
            get => (StringCollection)this[nameof(MonitorProcesses)];
            set => this[nameof(MonitorProcesses)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("<ActionSelection />")]
        public ActionSelection MonitorProcessesMatchActions
        {
            get => (ActionSelection)this[nameof(MonitorProcessesMatchActions)];
            set => this[nameof(MonitorProcessesMatchActions)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OnMatchMail
        {
            get => (string)this[nameof(OnMatchMail)];
            set => this[nameof(OnMatchMail)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OnMatchNumber
        {
            get => (string)this[nameof(OnMatchNumber)];
            set => this[nameof(OnMatchNumber)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int OnMatchCallTimeout
        {
            get => (int)this[nameof(OnMatchCallTimeout)];
            set => this[nameof(OnMatchCallTimeout)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int OnMatchCallRepeat
        {
            get => (int)this[nameof(OnMatchCallRepeat)];
            set => this[nameof(OnMatchCallRepeat)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public long OnMatchTelegramChatId
        {
            get => (long)this[nameof(OnMatchTelegramChatId)];
            set => this[nameof(OnMatchTelegramChatId)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public ulong OnMatchDiscordChannelId
        {
            get => (ulong)this[nameof(OnMatchDiscordChannelId)];
            set => this[nameof(OnMatchDiscordChannelId)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public long OnMatchPushsaferDeviceId
        {
            get => (long)this[nameof(OnMatchPushsaferDeviceId)];
            set => this[nameof(OnMatchPushsaferDeviceId)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int OnMatchPushsaferPriority
        {
            get => (int)this[nameof(OnMatchPushsaferPriority)];
            set => this[nameof(OnMatchPushsaferPriority)] = value;
        }
    }
}

/*
 * Tells whether an action can run on a match and hands out its target: an action needs its setting
 * filled and valid, and a notification also needs the server to allow at least one more of its
 * kind.
 */
using ColorStatusExecutableAction.Config;
using ColorStatusExecutableAction.Connectivity;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace ColorStatusExecutableAction
{
    public class OnMatchCanDo
    {
        public static OnMatchCanDo Instance { get; } = new();

        /// <summary>
        /// The counts last fetched from the server; null while none are known.
        /// </summary>
        public AvailableActions AvailableActions { get; set; }

        public bool CheckKill(out StringCollection processes)
        {
            processes = LocalSettings.Default.OnMatchKillProcesses;
            return processes?.Count > 0;
        }

        public bool CheckSave(out string path)
        {
            path = LocalSettings.Default.OnMatchSavePath;
            return Directory.Exists(path);
        }

        public bool CheckMail(out string emailTo)
        {
            emailTo = LocalSettings.Default.OnMatchMail;
            return MailAddress.TryCreate(emailTo, out _) && AvailableActions?.Mails > 0;
        }

        public bool CheckCall(out string phoneNumber)
        {
            phoneNumber = LocalSettings.Default.OnMatchNumber;
            return IsPhoneNumber(phoneNumber) && AvailableActions?.Calls > 0;
        }

        public bool CheckSms(out string phoneNumber)
        {
            phoneNumber = LocalSettings.Default.OnMatchNumber;
            return IsPhoneNumber(phoneNumber) && AvailableActions?.Sms > 0;
        }

        public bool CheckTelegram(out long chatId)
        {
            chatId = LocalSettings.Default.OnMatchTelegramChatId;
            return chatId != 0 && AvailableActions?.Telegrams > 0;
        }

        public bool CheckDiscord(out ulong channelId)
        {
            channelId = LocalSettings.Default.OnMatchDiscordChannelId;
            return channelId != 0 && AvailableActions?.Discords > 0;
        }

        public bool CheckPushsafer(out long deviceId)
        {
            deviceId = LocalSettings.Default.OnMatchPushsaferDeviceId;
            return deviceId > 0 && AvailableActions?.Pushsafers > 0;
        }

        /// <summary>
        /// An international number such as "+49 170 1234567".
        /// </summary>
        private static bool IsPhoneNumber(string phoneNumber) =>
            phoneNumber != null && Regex.IsMatch(phoneNumber, @"^\+[0-9][0-9 ]{5,}$");
    }
}

/*
 * Tests the OnMatchCanDo checks that decide whether a notification, save or kill can run. The
 * tests go through the shared LocalSettings.Default and OnMatchCanDo.Instance, which keep the
 * values set here for later tests in the same run.
 */
using ColorStatusExecutableAction.Config;
using ColorStatusExecutableAction.Connectivity;
using Xunit;

namespace ColorStatusExecutableAction.Tests
{
    public class OnMatchCanDoTests
    {
        [Fact]
        public void NotificationNeedsAValidTargetAndACountLeft()
        {
            LocalSettings.Default.OnMatchMail = "user@example.com";
            LocalSettings.Default.OnMatchNumber = "0170 1234567";
            OnMatchCanDo.Instance.AvailableActions = new AvailableActions { Mails = 1, Sms = 1 };

            Assert.True(OnMatchCanDo.Instance.CheckMail(out var mailTo));
            Assert.Equal("user@example.com", mailTo);
            // This number is refused, while the same number written with +49 passes, so the form
            // of the number is checked and not only whether one is set.
            Assert.False(OnMatchCanDo.Instance.CheckSms(out _));

            LocalSettings.Default.OnMatchNumber = "+49 170 1234567";
            Assert.True(OnMatchCanDo.Instance.CheckSms(out _));
            Assert.False(OnMatchCanDo.Instance.CheckCall(out _));

            OnMatchCanDo.Instance.AvailableActions = null;
            Assert.False(OnMatchCanDo.Instance.CheckMail(out _));
        }

        [Fact]
        public void KillAndSaveNeedTheirSettings()
        {
            // A new GUID under the temp folder names a folder that does not exist, so saving is
            // refused; the temp folder itself passes.
            LocalSettings.Default.OnMatchSavePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.False(OnMatchCanDo.Instance.CheckSave(out _));
            LocalSettings.Default.OnMatchSavePath = Path.GetTempPath();
            Assert.True(OnMatchCanDo.Instance.CheckSave(out _));

            // An empty kill list is refused; once a process is added, the out value lists the
            // processes to end.
            LocalSettings.Default.OnMatchKillProcesses = new();
            Assert.False(OnMatchCanDo.Instance.CheckKill(out _));
            LocalSettings.Default.OnMatchKillProcesses.Add("notepad");
            Assert.True(OnMatchCanDo.Instance.CheckKill(out var processes));
            Assert.Equal("notepad", processes[0]);
        }
    }
}

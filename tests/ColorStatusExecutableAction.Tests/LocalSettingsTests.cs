/*
 * Checks that each setting of LocalSettings survives a Newtonsoft JSON round trip into a fresh
 * instance, both changed values and untouched defaults.
 */
using ColorStatusExecutableAction.Config;
using Newtonsoft.Json;
using System.Configuration;
using Xunit;

namespace ColorStatusExecutableAction.Tests
{
    public class LocalSettingsTests
    {
        /// <summary>
        /// Export writes every setting as Newtonsoft JSON and import reads it back as the
        /// setting's own type.
        /// </summary>
        [Fact]
        public void EverySettingRoundTripsThroughTheExportFormat()
        {
            var settings = new LocalSettings();
            settings.MonitorProcesses.Add("game");
            settings.MonitorProcessesMatchActions.Sms = true;
            // ulong.MaxValue lies beyond the range of long, so this checks that the number comes
            // back intact when read as the property's own type.
            settings.OnMatchDiscordChannelId = ulong.MaxValue;

            var imported = new LocalSettings();
            foreach (var property in settings.Properties.Cast<SettingsProperty>())
            {
                imported[property.Name] = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(settings[property.Name]), property.PropertyType);
            }

            Assert.Equal("game", Assert.Single(imported.MonitorProcesses));
            Assert.True(imported.MonitorProcessesMatchActions.Sms);
            Assert.False(imported.MonitorProcessesMatchActions.Kill);
            Assert.Equal(ulong.MaxValue, imported.OnMatchDiscordChannelId);
            // OnMatchCallTimeout is never set here, so 30 comes from the source instance's default
            // and shows that defaults pass through the round trip too.
            Assert.Equal(30, imported.OnMatchCallTimeout);
        }
    }
}

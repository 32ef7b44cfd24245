/*
 * Runs Http's licence, count and action requests against a StandInServer that xUnit's per-test
 * construction starts for each test. The server listens on the port of the configured server and
 * gives each device one mail and two SMS. Recorded actions go to a temporary folder, which Dispose
 * removes.
 */
using ColorStatusExecutableAction.Connectivity;
using WebService;
using Xunit;

namespace ColorStatusExecutableAction.Tests
{
    public sealed class WebServiceTests : IDisposable
    {
        private readonly string actionsDirectory = Directory.CreateTempSubdirectory().FullName;
        private readonly StandInServer server;

        public WebServiceTests()
        {
            server = new StandInServer(new WebServiceSettings
            {
                Port = new Uri(App.Configuration.Server).Port,
                ActionsDirectory = actionsDirectory,
                AvailableActions = new() { ["*"] = new() { ["Mails"] = 1, ["Sms"] = 2 } },
            });
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(actionsDirectory, true);
        }

        [Fact]
        public void LicenceIsRefused()
        {
            Assert.Equal("", Http.RequestLicense("24.12.2026 10:00:00"));
        }

        [Fact]
        public void ActionLowersItsCountAndIsRefusedWhenUsedUp()
        {
            Assert.Equal(1u, Http.RequestAvailableActions().Mails);

            Assert.True(Http.DoAction(Connectivity.Action.Mail, "user@example.com", new { Subject = "Match" }));
            // The first send uses the only mail count, so the second is refused.
            Assert.False(Http.DoAction(Connectivity.Action.Mail, "user@example.com", new { Subject = "Match" }));

            var counts = Http.RequestAvailableActions();
            Assert.Equal((0u, 2u, 0u), (counts.Mails, counts.Sms, counts.Calls));
            Assert.Contains("\"Subject\": \"Match\"", File.ReadAllText(Directory.GetFiles(actionsDirectory, "*_Mail.json")[0]));
        }
    }
}

// Test helper: the members of the program's App that the tested files read, with the program's
// own appsettings.json, which points at the web-service stand-in on this machine.
using Microsoft.Extensions.Logging.Abstractions;

namespace ColorStatusExecutableAction
{
    public static class App
    {
        public static AppConfiguration Configuration { get; } = AppConfiguration.Load(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));

        public static ApplicationBase ApplicationBase { get; } = new(NullLoggerFactory.Instance, typeof(App).Assembly);

        public static string DeviceId { get; set; } = "test-device";
    }
}

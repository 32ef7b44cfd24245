/*
 * The program's fixed configuration, read from appsettings.json beside the program.
 */
using System.IO;
using System.Text.Json;

namespace ColorStatusExecutableAction
{
    public class AppConfiguration
    {
        /// <summary>
        /// Address of the web service, without a trailing slash.
        /// </summary>
        public string Server { get; set; }
        public int MonitorIntervalMs { get; set; } = 1000;
        /// <summary>
        /// How far each colour channel of a pixel may be from the watched colour.
        /// </summary>
        public int AllowedPixelAberrance { get; set; }
        public int NumberOfColorPixelsToMatch { get; set; } = 1;
        public bool StopAtMatch { get; set; }

        public static AppConfiguration Load(string path) => JsonSerializer.Deserialize<AppConfiguration>(File.ReadAllText(path));
    }
}

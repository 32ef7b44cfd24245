// Stand-in for the program's web service, which is not available: answers on this machine the
// requests that Connectivity/Http.cs and Connectivity/UpdateManager.cs make. It issues no licence,
// keeps the counts of actions per device from its settings file and records every action asked
// for instead of sending it.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebService
{
    public class WebServiceSettings
    {
        public int Port { get; set; } = 5080;
        public string UpdateVersion { get; set; } = "1.0.0";
        public string UpdateUrl { get; set; } = "";
        public string ActionsDirectory { get; set; } = "actions";

        /// <summary>
        /// Counts of actions left per device id, such as "Mails"; a device not listed starts with
        /// the counts under "*".
        /// </summary>
        public Dictionary<string, Dictionary<string, uint>> AvailableActions { get; set; } = new();

        public static WebServiceSettings Load(string path) => JsonSerializer.Deserialize<WebServiceSettings>(File.ReadAllText(path));
    }

    public sealed class StandInServer(WebServiceSettings settings) : IDisposable
    {
        private readonly HttpListener listener = new();

        public void Start()
        {
            listener.Prefixes.Add($"http://localhost:{settings.Port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    try { Handle(await listener.GetContextAsync()); }
                    catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
                }
            });
        }

        public void Dispose() => listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var resource = context.Request.Url.AbsolutePath.Trim('/');
            string response = null;
            try
            {
                if (resource == "update.xml")
                {
                    response = $"<item><version>{settings.UpdateVersion}</version><url>{settings.UpdateUrl}</url><mandatory>false</mandatory></item>";
                }
                else
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    var request = JsonNode.Parse(reader.ReadToEnd());
                    var deviceId = (string)request["DeviceId"];
                    response = resource switch
                    {
                        "requestlicense.php" => RequestLicense(deviceId, request),
                        "requestavailableactions.php" => JsonSerializer.Serialize(CountsOf(deviceId)),
                        "doaction.php" => DoAction(deviceId, request),
                        _ => null
                    };
                }

                context.Response.StatusCode = response == null ? 404 : 200;
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException or NullReferenceException)
            {
                context.Response.StatusCode = 400;
                response = null;
            }

            var bytes = Encoding.UTF8.GetBytes(response ?? "");
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        /// <summary>
        /// Always refuses: the stand-in holds no licence for any device.
        /// </summary>
        private static string RequestLicense(string deviceId, JsonNode request)
        {
            Console.WriteLine($"Licence refused for {deviceId} ({request["Software"]}, {request["DateTime"]})");
            return JsonSerializer.Serialize(new { LicenseKey = "" });
        }

        private Dictionary<string, uint> CountsOf(string deviceId)
        {
            lock (settings)
            {
                if (!settings.AvailableActions.TryGetValue(deviceId, out var counts))
                {
                    counts = new(settings.AvailableActions.GetValueOrDefault("*") ?? new());
                    settings.AvailableActions[deviceId] = counts;
                }

                return counts;
            }
        }

        /// <summary>
        /// Records the action in a file and lowers its count: the action "Mail" counts as "Mails",
        /// "Sms" as "Sms".
        /// </summary>
        private string DoAction(string deviceId, JsonNode request)
        {
            var action = (string)request["Action"];
            var key = action == "Sms" ? action : action + "s";
            bool success;
            lock (settings)
            {
                var counts = CountsOf(deviceId);
                success = counts.GetValueOrDefault(key) > 0;
                if (success)
                {
                    counts[key]--;
                }
            }

            Directory.CreateDirectory(settings.ActionsDirectory);
            var file = Path.Combine(settings.ActionsDirectory, $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fffffff}_{action}.json");
            File.WriteAllText(file, request.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            Console.WriteLine($"{action} to {request["Target"]} for {deviceId}: {(success ? "done" : "none left")}, recorded in {file}");

            return JsonSerializer.Serialize(new { Success = success });
        }
    }
}

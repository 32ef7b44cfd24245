// Stand-in for AutoUpdater.NET (no registry serves it): reads the appcast, an XML file with an
// item holding version, url and mandatory, compares its version with the running program's, and
// downloads and starts the update it names.
#pragma warning disable SYSLIB0014 // WebClient throws WebException, which the program's handler looks for.
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public class BasicAuthentication(string username, string password)
    {
        public override string ToString() =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
    }

    public class Mandatory
    {
        public bool Value { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public Mandatory Mandatory { get; set; } = new();
        public string DownloadURL { get; set; }
    }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        public static bool TopMost { get; set; }
        public static bool ReportErrors { get; set; }
        public static BasicAuthentication BasicAuthDownload { get; set; }
        public static Window Owner { get; private set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void SetOwner(Window owner) => Owner = owner;

        public static void Start(string appcastUrl)
        {
            var args = new UpdateInfoEventArgs { InstalledVersion = Assembly.GetEntryAssembly().GetName().Version };
            try
            {
                using var client = new WebClient();
                var item = XDocument.Parse(client.DownloadString(appcastUrl)).Root;
                args.CurrentVersion = (string)item.Element("version");
                args.DownloadURL = (string)item.Element("url");
                args.Mandatory.Value = (bool?)item.Element("mandatory") ?? false;
                args.IsUpdateAvailable = Version.Parse(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (Exception e)
            {
                args.Error = e;
            }

            // Raised on the UI thread, where its handler shows its messages and may shut down.
            Application.Current.Dispatcher.Invoke(() => CheckForUpdateEvent?.Invoke(args));
        }

        /// <summary>
        /// Downloads the update into the temporary folder and starts it.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
            using (var client = new WebClient())
            {
                if (BasicAuthDownload != null)
                {
                    client.Headers[HttpRequestHeader.Authorization] = BasicAuthDownload.ToString();
                }

                client.DownloadFile(args.DownloadURL, file);
            }

            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            return true;
        }
    }
}

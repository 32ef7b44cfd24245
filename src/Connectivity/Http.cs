/*
 * Sends JSON POST requests to the configured server and wraps three calls on it: fetching a
 * licence key, fetching the counts of allowed notification actions, and asking the server to
 * perform an action. Every request carries the device identifier. Each call blocks until the
 * response body is read, or until an error or timeout throws.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net;


namespace ColorStatusExecutableAction.Connectivity
{
    /// <summary>
    /// Per-channel counts of actions the server allows, filled by deserializing the server's JSON.
    /// A channel missing from the response stays at zero.
    /// </summary>
    public class AvailableActions
    {
        public uint Mails { get; set; }
        public uint Calls { get; set; }
        public uint Sms { get; set; }
        public uint WhatsApps { get; set; }
        public uint Telegrams { get; set; }
        public uint Discords { get; set; }
        public uint Pushsafers { get; set; }
    }

    public static class Http
    {
        /// <summary>
        /// Default request timeout in milliseconds, so five seconds.
        /// </summary>
        private const int Timeout = 5000;

        public static string HttpJsonPostRequest(string resource, string requestJson, int timeout = Timeout)
        {
            // The resource name is joined to the configured server address with a single slash.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(App.Configuration.Server + "/" + resource);
            httpWebRequest.Timeout = timeout;
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";

            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(requestJson);
            }

            // HttpWebRequest throws a WebException here for timeouts and error status codes rather
            // than returning a response, so callers choose whether to retry.
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        public static string RequestLicense(string dateTime)
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new { DeviceId = App.DeviceId, Software = App.ApplicationBase.AssemblyInformation.InformationStringTitleVersion, DateTime = dateTime });

            var responseJson = HttpJsonPostRequest("requestlicense.php", jsonString);
            dynamic responseObject = Newtonsoft.Json.Linq.JObject.Parse(responseJson);

            // The caller treats a null, a blank and a non-blank key as three different outcomes.
            return responseObject.LicenseKey;
        }

        public static AvailableActions RequestAvailableActions()
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new { DeviceId = App.DeviceId });

            var responseJson = HttpJsonPostRequest("requestavailableactions.php", jsonString);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<AvailableActions>(responseJson);
        }

        public static bool DoAction(Action action, string target, object content)
        {
            // The action is sent as its ToString() text, and the content is serialized as it is,
            // next to the target.
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new { DeviceId = App.DeviceId, Action = action.ToString(), Target = target, Content = content });

            var responseJson = HttpJsonPostRequest("doaction.php", jsonString);
            dynamic responseObject = Newtonsoft.Json.Linq.JObject.Parse(responseJson);

            // The server's Success field becomes the result of the request.
            return responseObject.Success;
        }
    }
}

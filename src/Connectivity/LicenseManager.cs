/*
 * Checks at start-up that the server has issued a licence for this device and ends the process
 * when it has not. It asks the server for a key tied to a UTC timestamp, retrying on errors. It
 * then verifies the key as an RSA SHA-256 signature over the device identifier followed by that
 * same timestamp, using the public key of a certificate embedded in the assembly. Every failure
 * shows a blocking message box before the process is killed.
 */
using ColorStatusExecutableAction.Resources;
using Microsoft.Extensions.Logging;
using Obvozo.Fundamental;
using Obvozo.Fundamental.DialogServices;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Task = System.Threading.Tasks.Task;

namespace ColorStatusExecutableAction.Connectivity
{
    public static class LicenseManager
    {
        private static readonly ILogger logger = App.ApplicationBase.LoggerFactory.CreateLogger("LicenseManager");

        /// <summary>
        /// Manifest resource name of the embedded certificate that holds the public key.
        /// </summary>
        private const string CertPem = "ColorStatusExecutableAction.Connectivity.cert.pem";

        private const int MaxRetries = 3;

        public static void VerifyLicense()
        {
            logger.LogDebug("Starting license verification");

            // The timestamp is part of the signed data, so it is fixed once here and reused for
            // every attempt and for verification. Invariant culture keeps the day.month.year
            // hour:minute:second format identical on every machine.
            var dateTime = DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // try to request license multiple times in case connectivity issues
            string licenseKey = null;
            // Makes up to three attempts, with a 100 ms pause after each failure. The first
            // attempt that returns without throwing ends the loop, even if the key it returned is
            // empty.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    licenseKey = Http.RequestLicense(dateTime);
                    logger.LogInformation("Got license key");
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Failed to request, retrying");
                    Task.Delay(100).Wait();
                    continue;
                }

                break;
            }

            // A null key is reported as the licence server being unreachable.
            if (licenseKey == null)
            {
                // Blocking on the async dialog keeps verification synchronous, so the process is
                // killed only after the user closes the message.
                App.DialogServices.MessageBoxService.ShowAsync("Failed to access license server", "Failed to access license server", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Error).GetAwaiter().GetResult();
                Process.GetCurrentProcess().Kill();
            }
            else if (string.IsNullOrWhiteSpace(licenseKey))
            {
                // An empty or whitespace key means the server holds no licence for this device.
                // The user may copy the device identifier to the clipboard before the process
                // ends.
                var result = App.DialogServices.MessageBoxService.ShowAsync("Product not licensed. Would you like to copy your key\n" + App.DeviceId + "\nto the clipboard?", "Product not licensed", MessageBoxButtons.YesNo, MessageBoxImages.Information).GetAwaiter().GetResult();

                if (result == MessageBoxResults.Yes)
                {
                    Clipboard.SetText(App.DeviceId);
                }

                Process.GetCurrentProcess().Kill();
            }
            else
            {
                byte[] certificateFile;
                // The certificate is read whole from the embedded resource into a byte array for
                // X509Certificate2.
                using (var stream = typeof(LicenseManager).Assembly.GetManifestResourceStream(CertPem))
                {
                    certificateFile = new byte[stream.Length];
                    stream.Read(certificateFile, 0, (int)stream.Length);
                }

                // The expected signed text is the device identifier directly followed by the
                // timestamp sent in the request, with no separator.
                if (!Verify(licenseKey, App.DeviceId + dateTime, certificateFile))
                {
                    App.DialogServices.MessageBoxService.ShowAsync("License can't be verified", "License can't be verified", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Error).GetAwaiter().GetResult();
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        private static bool Verify(string licenseKey, string licenseStringToVerify, byte[] certificateFile)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                return false;
            }

            var buffer = Encoding.UTF8.GetBytes(licenseStringToVerify);
            // The key must be Base64 text; malformed text throws a FormatException instead of
            // returning false.
            var signature = Convert.FromBase64String(licenseKey);

            using (var publicCertificate = new X509Certificate2(certificateFile))
            {
                var rsa = publicCertificate.GetRSAPublicKey();
                // Checks an RSA PKCS#1 v1.5 signature over the UTF-8 bytes, hashed with SHA-256.
                var verifiedSignature = rsa.VerifyData(buffer, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                return verifiedSignature;
            }
        }
    }
}

/*
 * Uses AutoUpdater.NET to check an appcast for new versions and ask the user whether to install
 * them. StartCheckForUpdates records whether the check runs in the background and starts the
 * library on a worker thread. The library then raises CheckForUpdateEvent, and its handler shows
 * dialogs, downloads the update or shuts the application down. Background checks stay silent
 * unless an update is found. A failed background check restarts a ten-minute timer whose tick
 * starts another background check.
 */
using AutoUpdaterDotNET;
using Microsoft.Extensions.Logging;
using Obvozo.Fundamental;
using Obvozo.Fundamental.DialogServices;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Application = System.Windows.Application;

namespace ColorStatusExecutableAction.Connectivity
{
    public class UpdateManager
    {
        private readonly ILogger logger;
        /// <summary>
        /// Interval of ten minutes in milliseconds. Its Elapsed handler starts a background check.
        /// </summary>
        private readonly System.Timers.Timer backgroundCheckUpdateTimer = new System.Timers.Timer(10 * 60 * 1000);
        private readonly string appcastUrl;

        /// <summary>
        /// Shared between StartCheckForUpdates and the event handler, which reads it to decide
        /// whether to show the "no update" and error messages. Each new check overwrites it.
        /// </summary>
        private bool startedInBackground;

        public UpdateManager(ILoggerFactory loggerFactory, string appcastUrl, string deviceId)
        {
            logger = loggerFactory.CreateLogger<UpdateManager>();

            this.appcastUrl = appcastUrl;

            this.backgroundCheckUpdateTimer.Elapsed += (s, e) => StartCheckForUpdates(true);

            AutoUpdater.TopMost = true;
            // The device identifier serves as both user name and password when the library
            // downloads the update.
            AutoUpdater.BasicAuthDownload = new BasicAuthentication(deviceId, deviceId);
            // Subscribing to this event replaces the library's own update dialog, so every message
            // comes from the handler below.
            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
        }

        public void SetOwner(Window owner)
        {
            AutoUpdater.SetOwner(owner);
        }

        private async void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // Any running timer is stopped first; only the failed background path below starts it
            // again.
            backgroundCheckUpdateTimer.Stop();
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    this.logger.LogInformation("Update available: {CurrentVersion}", args.CurrentVersion);

                    // A mandatory update leaves only two outcomes, install or close: declining it
                    // shuts the application down.
                    var mandatory = args.Mandatory.Value;
                    var dialogLines = new[]
                    {
                        $"A new version {args.CurrentVersion} is available, you have {args.InstalledVersion} installed.",
                        mandatory ? "This update is mandatory, declining it will close the application." : null,
                        "Do you want to download and install the update?"
                    };

                    // ConfigureAwait(true) resumes on the context the handler was raised on before
                    // Shutdown or DownloadUpdate is called.
                    var result = await App.DialogServices.MessageBoxService.ShowAsync(StringHelper.JoinNonEmpty(Environment.NewLine, dialogLines), "Update available", MessageBoxButtons.YesNo, MessageBoxImages.Question).ConfigureAwait(true);
                    if (result != MessageBoxResults.Yes)
                    {
                        if (mandatory)
                        {
                            Application.Current.Shutdown();
                        }
                        return;
                    }

                    try
                    {
                        // Download errors are caught and shown as a message built from the
                        // exception's messages.
                        AutoUpdater.DownloadUpdate(args);
                    }
                    catch (Exception ex)
                    {
                        await App.DialogServices.MessageBoxService.ShowAsync(ex.UnfoldMessages(Environment.NewLine), "Update failed", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Error).ConfigureAwait(false);
                    }
                }
                else
                {
                    this.logger.LogInformation("No updates available");

                    // Only a check the user started reports that no newer version exists.
                    if (!startedInBackground)
                    {
                        await App.DialogServices.MessageBoxService.ShowAsync("No new version is available", "No updates available", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Information).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                this.logger.LogWarning(args.Error, "Failed to check for updates");

                // Background failures are only logged and retried after ten minutes. Foreground
                // failures tell the user, with a dedicated message when the server could not be
                // reached.
                if (startedInBackground)
                {
                    backgroundCheckUpdateTimer.Start();
                }
                else
                {
                    if (args.Error is System.Net.WebException)
                    {
                        await App.DialogServices.MessageBoxService.ShowAsync("Checking for a new version failed since the update server is not reachable, please check your internet connection and try again later", "Update server not reachable", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Warning).ConfigureAwait(false);
                    }
                    else
                    {
                        await App.DialogServices.MessageBoxService.ShowAsync(args.Error.UnfoldMessages(Environment.NewLine), "Failed to check for updates", MessageBoxButtons.CloseAndCancel, MessageBoxImages.Warning).ConfigureAwait(false);
                    }
                }
            }
        }

        public void StartCheckForUpdates(bool background)
        {
            startedInBackground = background;
            this.logger.LogInformation("Start checking for updates at {AppcastUrl} in {ForegroundBackground}", appcastUrl, (background ? "background" : "foreground"));

            // The library reports its own errors only for foreground checks.
            AutoUpdater.ReportErrors = !background;

            // Runs on a thread-pool thread with invariant culture, so the library's parsing and
            // formatting do not depend on the user's regional settings.
            System.Threading.Tasks.Task.Run(() =>
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                AutoUpdater.Start(appcastUrl);
            });
        }
    }
}

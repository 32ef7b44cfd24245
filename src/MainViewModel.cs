/*
 * Watches screen areas and named processes on a timer and, on a match, runs the configured
 * actions. The constructor loads saved areas, builds the UI commands and starts a one-minute
 * refresh of the server-provided action list. Each monitor tick first checks the watched
 * processes, then screenshots each enabled area. A match passes to Match, which kills processes
 * and saves images at once but queues mail, call, SMS, Telegram, Discord and Pushsafer requests on
 * NotificationJobQueue. Areas are kept as a JSON string in LocalSettings, and export and import
 * carry every setting through an XML file of key/value pairs.
 */
using ColorStatusExecutableAction.Config;
using ColorStatusExecutableAction.Connectivity;
using ColorStatusExecutableAction.WindowMove;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obvozo.Fundamental;
using Obvozo.Fundamental.Collections;
using Obvozo.Fundamental.DialogServices;
using Obvozo.Fundamental.Io;
using Obvozo.Fundamental.Text;
using Obvozo.Fundamental.Wpf;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Size = System.Windows.Size;

namespace ColorStatusExecutableAction
{
    public class MainViewModel : DispatcherBindingBase
    {
        private readonly ILogger logger;

        /// <summary>
        /// Used with Monitor.TryEnter so the startup run, the one-minute timer and the post-match
        /// job never fetch the action list at the same time; a call that finds it held is skipped,
        /// not queued.
        /// </summary>
        private readonly object updateAvailableActionsLockObject = new();

        private readonly System.Timers.Timer updateAvailableActionsTimer;

        public CommandHandler Command_CheckUpdates { get; }
        public CommandHandler Command_ShowSettings { get; }
        public CommandHandler Command_ImportSettings { get; }
        public CommandHandler Command_ExportSettings { get; }
        public CommandHandler Command_RefreshProcesses { get; }
        public CommandHandler Command_SelectOnMatchSavePath { get; }
        public CommandHandler Command_MoveWindow { get; }
        public CommandHandler Command_TestActions { get; }
        public CommandHandler Command_AddArea { get; }
        public CommandHandler<Area> Command_RemoveArea { get; }
        public CommandHandler Command_ResetAreas { get; }
        public CommandHandler<Area> Command_PickMonitorColor { get; }
        public CommandHandler<Area> Command_ExtractTextToClipboard { get; }
        public CommandHandler Command_PickMoveWindowXY { get; }

        /// <summary>
        /// Holds the last result of Http.RequestAvailableActions, or null after a failed fetch.
        /// </summary>
        private AvailableActions availableActions;
        public AvailableActions AvailableActions
        {
            get => availableActions;
            set { SetAndRaise(ref availableActions, value); OnMatchCanDo.Instance.AvailableActions = value; }
        }

        /// <summary>
        /// Enumerates the open windows again on every read, so the list reflects the desktop at the
        /// moment the binding asks.
        /// </summary>
        public IEnumerable<string> AvailableWindows => Win32Winuser.GetOpenWindows().Select(h => Win32Winuser.GetWindowTitle(h));

        private IReadOnlyList<string> availableProcesses;
        public IReadOnlyList<string> AvailableProcesses
        {
            get => availableProcesses;
            set => SetAndRaise(ref availableProcesses, value);
        }

        private bool monitorProcessMatched;
        public bool MonitorProcessMatched
        {
            get => monitorProcessMatched;
            set => SetAndRaise(ref monitorProcessMatched, value);
        }

        public InternalObservableCollection<Area> Areas { get; } = new();

        /// <summary>
        /// Comma-separated titles of the areas whose screenshots go out with a match; AreasChanged
        /// raises its change notice.
        /// </summary>
        public string ImagesToHandleAreaTitles => string.Join(", ", Areas.Where(a => a.HandleImage).Select(a => a.Title));

        /// <summary>
        /// Held for the whole of a monitor tick, so a tick that fires while the previous one still
        /// runs is dropped instead of overlapping.
        /// </summary>
        private readonly object monitorLockObject = new();
        public bool DoMonitor
        {
            // The monitor timer's Enabled flag is the single source of truth for whether
            // monitoring runs.
            get => monitorTimer.Enabled;
            set
            {
                // Starting clears pending notifications and every area's match state, so a match
                // from an earlier run cannot fire or suppress alerts in the new one; stopping
                // keeps them.
                if (value)
                {
                    NotificationJobQueue.Clear();
                    MonitorProcessMatched = false;
                    Areas.ForEach(a => { a.MatchAt = null; a.Matched = false; });
                }

                monitorTimer.Enabled = value;
                OnPropertyChanged();
                // The setter is also reached from the timer thread when StopAtMatch stops
                // monitoring, so the CanExecute refresh for the commands that depend on DoMonitor
                // is marshalled to the UI thread.
                InvokeIfRequired(() =>
                {
                    Command_TestActions.RaiseCanExecuteChanged();
                    Command_AddArea.RaiseCanExecuteChanged();
                    Command_RemoveArea.RaiseCanExecuteChanged();
                });
            }
        }
        public JobQueue NotificationJobQueue { get; } = new JobQueue(App.ApplicationBase.LoggerFactory, 5000);

        public MainViewModel()
        {
            logger = App.ApplicationBase.LoggerFactory.CreateLogger<MainViewModel>();

            // A broken settings string is only logged, so the window still opens with whatever
            // areas were added before the failure.
            try { LoadSettings(); }
            catch (Exception e) { logger.LogWarning(e, "Failed to load settings"); }

            // The interval comes from App.Configuration at construction, so a later change to it
            // does not affect this timer.
            monitorTimer = new(App.Configuration.MonitorIntervalMs);
            monitorTimer.Elapsed += MonitorTimer_Elapsed;

            Command_CheckUpdates = new(() => App.StartCheckForUpdates(false));

            Command_ShowSettings = new(App.ShowSettings);

            Command_ImportSettings = new(ImportSettings);
            Command_ExportSettings = new(ExportSettings);

            // Collects each running process name once and sorts it for the process picker.
            Command_RefreshProcesses = new(() => AvailableProcesses = Process.GetProcesses().Select(p => p.ProcessName).Distinct().OrderBy(p => p).ToList());

            Command_SelectOnMatchSavePath = new(SelectOnMatchSavePath);

            Command_MoveWindow = new(MoveWindow);

            // Testing, adding and removing areas are disabled while monitoring runs; the DoMonitor
            // setter re-evaluates these three commands.
            Command_TestActions = new(TestActions, () => !DoMonitor);

            Command_AddArea = new(AddArea, () => !DoMonitor);

            Command_RemoveArea = new(a => { RemoveArea(a, true); }, () => !DoMonitor);

            Command_ResetAreas = new(() => Areas.ForEach(a => a.Reset(true, false)));

            Command_PickMonitorColor = new(PickMonitorColor);

            Command_ExtractTextToClipboard = new(ExtractTextToClipboard);

            Command_PickMoveWindowXY = new(PickMoveWindowXY);

            // Subscribed after LoadSettings, so the areas added during construction do not raise
            // ImagesToHandleAreaTitles through this handler.
            Areas.Changed += AreasChanged;

            // The first fetch runs on a worker thread so the constructor does not wait on the
            // network.
            Task.Run(() =>
            {
                UpdateAvailableActions();
            });

            updateAvailableActionsTimer = new(TimeSpan.FromMinutes(1));
            updateAvailableActionsTimer.Elapsed += (s, e) => UpdateAvailableActions();
            updateAvailableActionsTimer.Start();
        }

        private void AreasChanged(object sender, EventArgs e)
        {
            // Any change that is not a property change, such as an add or remove, or a change of
            // Title or HandleImage, can alter the summary, so only those refresh
            // ImagesToHandleAreaTitles.
            if (e is not PropertyChangedEventArgs pceArgs ||
                pceArgs.PropertyName == nameof(Area.Title) ||
                pceArgs.PropertyName == nameof(Area.HandleImage))
            {
                OnPropertyChanged(nameof(ImagesToHandleAreaTitles));
            }
        }

        private void UpdateAvailableActions()
        {
            if (Monitor.TryEnter(updateAvailableActionsLockObject))
            {
                try
                {
                    // On any failure the list is set to null rather than kept stale.
                    try { AvailableActions = Http.RequestAvailableActions(); logger.LogDebug("Updated available actions"); }
                    catch (Exception exc) { AvailableActions = null; logger.LogWarning(exc, "Failed to update available actions"); }
                }
                finally { Monitor.Exit(updateAvailableActionsLockObject); }
            }
            else
            {
                logger.LogWarning("Skipping to update available actions");
            }
        }

        /// <summary>
        /// Builds a new one-entry array on each read.
        /// </summary>
        public static ImmutableArray<FileExtension> SettingsFileExtensions => new FileExtension[]
        {
            new("XML file", "xml"),
        }.ToImmutableArray();

        public void SaveSettings()
        {
            // Areas go into a single string setting as System.Text.Json, and LoadSettings reads
            // that same format back.
            LocalSettings.Default.Areas = System.Text.Json.JsonSerializer.Serialize(Areas.ToList());

            LocalSettings.Default.Save();
        }

        private void LoadSettings()
        {
            // With confirm false RemoveArea reaches no await, so every selector and area is
            // removed before the saved ones are added.
            Areas.ToList().ForEach(a => RemoveArea(a, false));

            if (!string.IsNullOrEmpty(LocalSettings.Default.Areas))
            {
                // An empty setting leaves the list empty, and each stored area gets its selector
                // through AddArea just like a new one.
                var areas = System.Text.Json.JsonSerializer.Deserialize<List<Area>>(LocalSettings.Default.Areas);
                areas.ForEach(AddArea);
            }
        }

        private void ImportSettings()
        {
            try
            {
                if (App.DialogServices.OpenFileDialogService.Show())
                {
                    // The file is a list of key/value pairs, where each value is the Newtonsoft
                    // JSON of one setting, as written by ExportSettings.
                    var serializer = new XmlSerializer(typeof(List<(string key, string value)>));
                    using (FileStream fs = File.Open(App.DialogServices.OpenFileDialogService.FilePath, FileMode.Open))
                    {
                        var settings = (List<(string key, string value)>)serializer.Deserialize(fs);

                        // Duplicate keys are rejected before any setting is written, so a bad file
                        // changes nothing.
                        if (!settings.IsUnique(s => s.key))
                        {
                            throw new InvalidOperationException("Keys of settings are not unique");
                        }

                        foreach (var settingsItem in settings)
                        {
                            var property = LocalSettings.Default.Properties.Cast<SettingsProperty>().
                                FirstOrDefault(sp => sp.Name == settingsItem.key);
                            // Keys that match no setting property are ignored; each value is
                            // converted to that property's own type.
                            if (property != null)
                            {
                                LocalSettings.Default[property.Name] = JsonConvert.DeserializeObject(settingsItem.value, property.PropertyType);
                            }
                        }
                    }

                    // Rebuilds Areas from the Areas string that may have just been imported.
                    LoadSettings();
                }
            }
            catch (Exception e)
            {
                // Errors from reading, parsing or converting end here and are shown without
                // awaiting the message box.
                App.DialogServices.MessageBoxService.ShowAsync(e.Message, "Failed to import settings", MessageBoxButtons.Ok, MessageBoxImages.Error);
            }
        }

        public void ExportSettings(string path)
        {
            // Saving first writes the current Areas list into its string setting, so the export
            // holds the live areas and not the last saved ones.
            SaveSettings();

            List<(string key, string value)> settings = new();
            foreach (var property in LocalSettings.Default.Properties.Cast<SettingsProperty>())
            {
                // Every setting, Areas included, becomes its Newtonsoft JSON; the Areas string is
                // therefore written as a JSON string literal and import turns it back into a
                // string.
                settings.Add((property.Name, JsonConvert.SerializeObject(LocalSettings.Default[property.Name])));
            }

            if (!settings.IsUnique(s => s.key))
            {
                throw new Exception("Keys of settings are not unique");
            }

            XmlSerializer serializer = new(typeof(List<(string key, string value)>));
            // FileMode.Create replaces an existing file at the chosen path.
            using (FileStream fs = File.Open(path, FileMode.Create))
            {
                serializer.Serialize(fs, settings);
            }
        }

        private void ExportSettings()
        {
            try
            {
                if (App.DialogServices.SaveFileDialogService.Show(
                    "Einstellungen exportieren",
                    "ColorStatusExecutableActionConfig",
                    null,
                    SettingsFileExtensions))
                {
                    ExportSettings(App.DialogServices.SaveFileDialogService.FilePath);
                }
            }
            catch (Exception e)
            {
                App.DialogServices.MessageBoxService.ShowAsync(e.Message, "Failed to export settings", MessageBoxButtons.Ok, MessageBoxImages.Error);
            }
        }

        private void SelectOnMatchSavePath()
        {
            // The dialog opens at the current save folder, and cancelling leaves the setting
            // untouched.
            if (App.DialogServices.OpenFolderDialogService.Show("Select path to save", LocalSettings.Default.OnMatchSavePath))
            {
                LocalSettings.Default.OnMatchSavePath = App.DialogServices.OpenFolderDialogService.FolderPath;
            }
        }

        private async void TestActions()
        {
            var actionSelection = await App.ShowActionSelectionDialog("Select actions to test", null).ConfigureAwait(true);
            if (actionSelection != null)
            {
                // Fresh screenshots are taken first, because Match sends each area's last
                // screenshot and those would otherwise be old or missing.
                Areas.Where(a => a.Enabled).ForEach(a => a.TakeScreenshot());
                // Calls Match directly with the chosen actions, bypassing the delay, the Matched
                // flag and StopAtMatch; images of enabled areas marked HandleImage are included.
                Match(DateTime.Now, "Test", new(new[] { "Test button" }), actionSelection, true);

                await App.DialogServices.MessageBoxService.ShowAsync("Test executed", "Test executed", MessageBoxButtons.Ok, MessageBoxImages.Information).ConfigureAwait(false);
            }
        }

        private void AddArea()
        {
            AddArea(new());
        }

        private void AddArea(Area area)
        {
            // The on-screen selector is registered before the area joins the list, and RemoveArea
            // undoes both the same way.
            App.AddAreaSelector(area);
            Areas.Add(area);
        }

        private async void RemoveArea(Area area, bool confirm)
        {
            if (area != null)
            {
                // Only a Yes answer removes the area when confirm is true; a null area does
                // nothing.
                if (!confirm || (await App.DialogServices.MessageBoxService.ShowAsync(area.Title, "Remove this area?", MessageBoxButtons.YesNo, MessageBoxImages.Question).ConfigureAwait(true)) == MessageBoxResults.Yes)
                {
                    App.RemoveAreaSelector(area);
                    Areas.Remove(area);
                }
            }
        }

        private static void MoveWindow()
        {
            var windowToMove = LocalSettings.Default.MoveWindowTitle;
            // A blank title does nothing; otherwise every top-level window whose title equals it
            // exactly is moved to the saved X and Y.
            if (!string.IsNullOrWhiteSpace(windowToMove))
            {
                var positionToMove = new Position(LocalSettings.Default.MoveWindowX, LocalSettings.Default.MoveWindowY);

                List<(nint handle, string title)> windows = Win32Winuser.GetOpenWindows().ConvertAll(h => (h, Win32Winuser.GetWindowTitle(h)));
                windows.Where(w => w.title == windowToMove).ForEach(w => Win32Winuser.SetWindowPosition(w.handle, positionToMove));
            }
        }

        private static async void PickMonitorColor(Area area)
        {
            Color oldColor = area.MonitorColor;

            using (ManualResetEvent waitHandle = new(false))
            {
                var mouse = new ColorPicker.Mouse.MouseInfoProvider();

                // The area colour follows the pointer as a live preview; a primary click keeps the
                // current colour, while a secondary click or Esc restores the old one.
                mouse.MouseColorChanged += (s, e) => area.MonitorColor = e.ToMediaColor();
                mouse.OnMouseDown += (s, e) => waitHandle.Set();
                mouse.OnSecondaryMouseUp += (s, e) => { area.MonitorColor = oldColor; waitHandle.Set(); };
                mouse.OnEscKeyDown += s => { area.MonitorColor = oldColor; waitHandle.Set(); };
                mouse.Start();

                // Awaiting the handle keeps the using block open until the user has finished
                // picking.
                await waitHandle.WaitOneAsync().ConfigureAwait(false);
            }
        }

        private static void ExtractTextToClipboard(Area area)
        {
            try
            {
                // A new screenshot is taken so the text comes from what is on screen now; failures
                // appear in a message box.
                area.TakeScreenshot();

                var text = ImageAnalyzer.ExtractText(area.MonitorAreaScreenshot);
                Clipboard.SetText(text);
            }
            catch (Exception e)
            {
                App.DialogServices.MessageBoxService.ShowAsync(e.Message, "Failed to extract text to clipboard", MessageBoxButtons.Ok, MessageBoxImages.Error);
            }
        }

        private static async void PickMoveWindowXY()
        {
            int oldX = LocalSettings.Default.MoveWindowX;
            int oldY = LocalSettings.Default.MoveWindowY;

            using (ManualResetEvent waitHandle = new(false))
            {
                var mouse = new ColorPicker.Mouse.MouseInfoProvider();

                // The pointer position is written straight into the settings as it moves; a
                // primary click keeps it, while a secondary click or Esc restores the old X and Y.
                mouse.MousePositionChanged += (s, e) =>
                {
                    LocalSettings.Default.MoveWindowX = Convert.ToInt32(e.X);
                    LocalSettings.Default.MoveWindowY = Convert.ToInt32(e.Y);
                };

                mouse.OnMouseDown += (s, e) => waitHandle.Set();
                mouse.OnSecondaryMouseUp += (s, e) =>
                {
                    LocalSettings.Default.MoveWindowX = oldX;
                    LocalSettings.Default.MoveWindowY = oldY;

                    waitHandle.Set();
                };
                mouse.OnEscKeyDown += s =>
                {
                    LocalSettings.Default.MoveWindowX = oldX;
                    LocalSettings.Default.MoveWindowY = oldY;

                    waitHandle.Set();
                };
                mouse.Start();

                await waitHandle.WaitOneAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Created in the constructor with the configured interval; DoMonitor starts and stops it.
        /// </summary>
        private readonly System.Timers.Timer monitorTimer;

        private void MonitorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that finds the previous one still running is skipped entirely.
            if (Monitor.TryEnter(monitorLockObject))
            {
                logger.LogTrace("Monitoring");

                try
                {
                    DateTime matchTime = DateTime.Now;

                    // Each enabled watched name with no running process counts as missing; with
                    // StopAtMatch, monitoring stops at the first one found but the loop still
                    // collects the rest.
                    if (LocalSettings.Default.MonitorProcessesEnabled)
                    {
                        List<string> notFoundProcesses = new();
                        foreach (var monitorProcess in LocalSettings.Default.MonitorProcesses)
                        {
                            if (Process.GetProcessesByName(monitorProcess).Length == 0)
                            {
                                if (App.Configuration.StopAtMatch)
                                {
                                    DoMonitor = false;
                                }

                                notFoundProcesses.Add(monitorProcess);
                            }
                        }

                        // Missing processes raise Match on every tick while they stay missing, as
                        // nothing latches here, and the return skips the area checks for that
                        // tick; no images are sent.
                        if (notFoundProcesses.Count > 0)
                        {
                            MonitorProcessMatched = true;
                            Match(matchTime, "Process monitoring misses", notFoundProcesses, LocalSettings.Default.MonitorProcessesMatchActions, false);
                            return;
                        }
                    }

                    // The time is taken again, so the area delay is measured from after the
                    // process check.
                    matchTime = DateTime.Now;
                    var matchAreaTitles = new List<string>();
                    Area firstMatchAreaWithOnMatchActions = null;
                    foreach (var area in Areas.Where(a => a.Enabled))
                    {
                        area.TakeScreenshot();

                        var isMatching = false;
                        // The text check runs only when the colour check found nothing, so an area
                        // matches if either test succeeds.
                        if (area.MonitorColorEnabled)
                        {
                            if (!isMatching)
                            {
                                isMatching = ImageAnalyzer.FindColor(area.MonitorAreaScreenshot, area.MonitorDrawingColor, App.Configuration.AllowedPixelAberrance, App.Configuration.NumberOfColorPixelsToMatch);
                            }
                        }
                        if (area.MonitorTextsEnabled)
                        {
                            if (!isMatching)
                            {
                                isMatching = ImageAnalyzer.FindText(area.MonitorAreaScreenshot, area.MonitorTexts);
                            }
                        }

                        // The delay starts at the first matching tick: with MatchDelay 3000 and a
                        // match seen at 10:00:00, MatchAt becomes 10:00:03, and the area counts as
                        // due on the first tick at or after that time.
                        if (isMatching && !area.MatchAt.HasValue)
                        {
                            area.MatchAt = matchTime.AddMilliseconds(area.MatchDelay);
                        }

                        // A null MatchAt makes this comparison false. This method never sets
                        // MatchAt back to null; starting DoMonitor does.
                        if (matchTime >= area.MatchAt)
                        {
                            // Matched latches the area, so it is reported once when it becomes due
                            // and not on every later tick.
                            if (!area.Matched)
                            {
                                area.Matched = true;

                                if (App.Configuration.StopAtMatch)
                                {
                                    DoMonitor = false;
                                }

                                matchAreaTitles.Add(area.Title);
                                // The actions come from the first newly matched area in list
                                // order; the other areas that matched in the same tick only add
                                // their titles.
                                firstMatchAreaWithOnMatchActions = firstMatchAreaWithOnMatchActions ?? area;
                            }
                        }
                        else
                        {
                            area.Matched = false;
                        }
                    }

                    if (matchAreaTitles.Count > 0)
                    {
                        Match(matchTime, "Color status match", matchAreaTitles, firstMatchAreaWithOnMatchActions.OnMatchDoActions, true);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception in a tick is logged and the lock released, so the timer keeps
                    // running.
                    logger.LogWarning(exc, "Monitoring failed");
                }
                finally { Monitor.Exit(monitorLockObject); }
            }
        }

        private void AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action action, string target, object content)
        {
            // The job returns false only for a WebException; a success and any other exception
            // both return true, and the other exception is logged as unexpected.
            NotificationJobQueue.AddJob(() =>
            {
                try { Http.DoAction(action, target, content); logger.LogDebug("Notification job {Action} done", action); }
                catch (WebException exc) { logger.LogWarning(exc, "Notification job {Action} timed out", action); return false; }
                catch (Exception exc) { logger.LogWarning(exc, "Notification job {Action} failed unexpectedly", action); }

                return true;
            });
        }

        private void Match(DateTime time, string title, List<string> matchNames, ActionSelection actions, bool handleImages)
        {
            string output = "";
            // Process misses pass false, so they carry no screenshots; otherwise enabled areas
            // marked HandleImage supply images.
            List<Area> imagesToHandle = handleImages ? Areas.Where(a => a.Enabled && a.HandleImage).ToList() : new();
            logger.LogDebug("Handling {ImagesToHandleCount} images", imagesToHandle.Count);

            // Each action runs only if it was selected and the matching OnMatchCanDo check passes,
            // and that check also supplies its target, such as the processes, folder, address or
            // number.
            if (actions.Kill && OnMatchCanDo.Instance.CheckKill(out var processesOnMatchKill))
            {
                logger.LogInformation("Starting to Kill");
                List<Process> processes = new();
                foreach (var p in processesOnMatchKill)
                {
                    processes.AddRange(Process.GetProcessesByName(p));
                }

                // Each kill result, success or failure, is added to output, which the mail, SMS,
                // Telegram, Discord and Pushsafer messages include.
                if (processes.Count > 0)
                {
                    foreach (var process in processes)
                    {
                        try { process.Kill(); output += $"Killed process '{process.ProcessName}'{Environment.NewLine}"; }
                        catch (Exception exc) { output += $"Failed to kill process '{process.ProcessName}': {exc.Message}{Environment.NewLine}"; }
                    }
                }

                logger.LogInformation(output);
            }

            if (actions.Save && OnMatchCanDo.Instance.CheckSave(out var onMatchSavePath))
            {
                logger.LogInformation("Starting to Save");

                foreach (var imageToHandle in imagesToHandle)
                {
                    // File names are the match time plus the cleaned area title; if Title.png and
                    // Title_1.png already exist, the loop tries _1 and then _2 and saves as _2.
                    string path = Path.Combine(onMatchSavePath, $"{time:yyyy-MM-dd_HH-mm-ss}_{PathHelper.RemoveInvalidFileNameChars(imageToHandle.Title)}.png");

                    int i = 1;
                    try
                    {
                        while (File.Exists(path))
                        {
                            path = Path.Combine(onMatchSavePath, $"{time:yyyy-MM-dd_HH-mm-ss}_{PathHelper.RemoveInvalidFileNameChars(imageToHandle.Title)}_{i}.png");
                            i++;
                        }

                        imageToHandle.MonitorAreaScreenshot.Save(path);
                    }
                    catch (Exception e)
                    {
                        logger.LogWarning(e, "Failed to save");
                        // The first failure stops the saving of the remaining images too.
                        break;
                    }
                }
            }

            if (actions.Mail && OnMatchCanDo.Instance.CheckMail(out var emailTo))
            {
                logger.LogInformation("Starting to Mail");

                StringBuilder bodyHtmlBuilder = new StringBuilder();
                bodyHtmlBuilder.Append("<html><body>");
                bodyHtmlBuilder.Append("Hallo,<br><br>");
                bodyHtmlBuilder.Append(HttpUtility.HtmlEncode("unser System hat die nachfolgende Unregelmäßigkeit festgestellt."));
                bodyHtmlBuilder.Append("<br>");
                bodyHtmlBuilder.Append(HttpUtility.HtmlEncode("Bitte überprüfe Deinen Flugsimulator, um sicherzustellen, dass alles ordnungsgemäß funktioniert."));
                bodyHtmlBuilder.Append("<br><br>");
                bodyHtmlBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}<br><br>", HttpUtility.HtmlEncode(title), HttpUtility.HtmlEncode(string.Join(", ", matchNames)));

                List<object> embeddedImages = new List<object>();
                foreach (var imageToHandle in imagesToHandle)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Image ids run image_1, image_2 and so on; each img tag refers to its id,
                        // and the base64 PNG travels beside the body under that id.
                        string imageCid = $"image_{embeddedImages.Count + 1}";
                        imageToHandle.MonitorAreaScreenshot.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        string imageBase64 = Convert.ToBase64String(ms.ToArray());
                        bodyHtmlBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}<br>{1}<br><img src='cid:{2}'><br><br>", time.ToShortDateTimeString(" "), HttpUtility.HtmlEncode(imageToHandle.Title), imageCid);
                        embeddedImages.Add(new { Id = imageCid, Type = "image/png", Data = imageBase64 });
                    }
                }

                // The kill report is HTML-encoded like the other text before it is added to the
                // body.
                bodyHtmlBuilder.AppendFormat(CultureInfo.InvariantCulture, "<br>{0}", HttpUtility.HtmlEncode(output));
                bodyHtmlBuilder.AppendFormat(CultureInfo.InvariantCulture, "<br><br>{0}<br>{1}", HttpUtility.HtmlEncode("Mit freundlichen Grüßen"), HttpUtility.HtmlEncode("Ihr Flight-Sim-Alerts-Team"));
                bodyHtmlBuilder.Append("</body></html>");


                var requestContent = new { Subject = title + ": " + string.Join(", ", matchNames), Body = bodyHtmlBuilder.ToString(), Images = embeddedImages };

                // Mail, like every notification below, is only queued here; sending happens later
                // on NotificationJobQueue.
                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Mail, emailTo, requestContent);
            }

            if (actions.Call && OnMatchCanDo.Instance.CheckCall(out var phoneNumberToCall))
            {
                logger.LogInformation("OnMatchDoCall");

                // A call carries just the title, along with the call timeout and repeat values
                // from the settings.
                var requestContent = new { Message = title, Timeout = LocalSettings.Default.OnMatchCallTimeout, Repeat = LocalSettings.Default.OnMatchCallRepeat };

                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Call, phoneNumberToCall, requestContent);
            }

            if (actions.Sms && OnMatchCanDo.Instance.CheckSms(out var phoneNumberForSms))
            {
                logger.LogInformation("Starting to Sms");

                var requestContent = new { Message = $"{title}\r\n{string.Join(", ", matchNames)}\r\n\r\n{output}" };

                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Sms, phoneNumberForSms, requestContent);
            }

            if (actions.Telegram && OnMatchCanDo.Instance.CheckTelegram(out var chatId))
            {
                logger.LogInformation("Starting to Telegram");

                // Each screenshot becomes a base64 PNG attachment named image.png.
                List<object> attachments = new List<object>();
                foreach (var imageToHandle in imagesToHandle)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        imageToHandle.MonitorAreaScreenshot.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        attachments.Add(new { Name = "image.png", Type = "image/png", Data = Convert.ToBase64String(ms.ToArray()) });
                    }
                }

                var requestContent = new { Message = $"{title}\r\n{string.Join(", ", matchNames)}\r\n\r\n{output}", Images = attachments };

                // The numeric chat id is formatted with the invariant culture to form the request
                // target.
                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Telegram, chatId.ToString(CultureInfo.InvariantCulture), requestContent);
            }

            if (actions.Discord && OnMatchCanDo.Instance.CheckDiscord(out var channelId))
            {
                logger.LogInformation("Starting to Discord");

                List<object> attachments = new List<object>();
                foreach (var imageToHandle in imagesToHandle)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        imageToHandle.MonitorAreaScreenshot.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        attachments.Add(new { Name = "image.png", Type = "image/png", Data = Convert.ToBase64String(ms.ToArray()) });
                    }
                }

                var requestContent = new { Message = $"{title}\r\n{string.Join(", ", matchNames)}\r\n\r\n{output}", Images = attachments };

                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Discord, channelId.ToString(CultureInfo.InvariantCulture), requestContent);
            }

            if (actions.Pushsafer && OnMatchCanDo.Instance.CheckPushsafer(out var numberPushsafer))
            {
                logger.LogInformation("Starting to Pushsafer");

                List<object> attachments = new List<object>();
                foreach (var imageToHandle in imagesToHandle)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        imageToHandle.MonitorAreaScreenshot.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        attachments.Add(new { Name = "image.png", Type = "image/png", Data = Convert.ToBase64String(ms.ToArray()) });
                    }
                }

                // Pushsafer sends the title separately and the match names plus the kill report as
                // the message, along with the configured priority.
                var requestContent = new { Title = title, Message = string.Join(", ", matchNames) + "\r\n\r\n" + output, Images = attachments, Priority = LocalSettings.Default.OnMatchPushsaferPriority };

                AddHttpNotificationJob(ColorStatusExecutableAction.Connectivity.Action.Pushsafer, numberPushsafer.ToString(CultureInfo.InvariantCulture), requestContent);
            }

            // Queued after the notification jobs, so the action list is refreshed again once this
            // match's requests are in the queue.
            NotificationJobQueue.AddJob(() => { UpdateAvailableActions(); return true; });
        }
    }
}

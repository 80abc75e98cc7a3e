/*
 * Runs the WPF client as a single instance and keeps it updated with Squirrel. Main first clears
 * leftover installer files, lets Squirrel handle its install and uninstall hooks, and starts the
 * App only if no other instance holds the single-instance identifier. OnStartup starts a
 * background thread that polls the update server in a loop. After an update is applied and
 * announced, that thread blocks on the two shared wait handles. The RestartNow and RestartLater
 * message handlers set those handles. On restart or sign-out, OnExit launches the executable from
 * the updated app folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.CrashReporter;
using Intuit.FenriVex.QBOWinClient.Features;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Microsoft.Shell;
using NuGet;
using Squirrel;
using Squirrel.Shell;

namespace Intuit.FenriVex.QBOWinClient.QBWinClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Identifier passed to SingleInstance; every process of the app must use the same value
        /// for the first-instance check to find the running copy.
        /// </summary>
        private const string singleInstance = "5CACF0AC-DB9F-4B21-A8B4-9A0BDD151C98";
        /// <summary>
        /// Index matters: WaitAny in doUpdate returns the index of the handle that was set, where 0
        /// is set by RestartNowMessage and 1 by RestartLaterMessage. AutoResetEvent clears itself
        /// after releasing the waiter, so each user answer is consumed by one wait.
        /// </summary>
        private static readonly WaitHandle[] waitHandles = new WaitHandle[] {
            new AutoResetEvent(false),
            new AutoResetEvent(false)
        };
        /// <summary>
        /// Set by doUpdate to the folder of the newly applied release and read by GetExePath at
        /// exit; it stays null until an update completes in this process.
        /// </summary>
        public static string exeDirPath;

        [STAThread]
        public static void Main()
        {
            // Runs before Squirrel's event handling, so the cleanup also happens on Squirrel's
            // install and uninstall launches, which Squirrel ends after calling the matching
            // callback.
            DeleteInstallerFiles();
            SquirrelAwareApp.HandleEvents(onInitialInstall: OnInitialInstall, onAppUpdate: OnAppUpdate, onAppUninstall: OnAppUninstall);
            // A later launch gets false here and exits; the running instance is signalled instead
            // and handles it in SignalExternalCommandLineArgs.
            if (SingleInstance<App>.InitializeAsFirstInstance(singleInstance))
            {
                var application = new App();
                application.InitializeComponent();
                application.ShutdownMode = ShutdownMode.OnMainWindowClose;
                application.Run();
                // Reached only after Run returns, when the main window has closed and the
                // dispatcher has stopped.
                SingleInstance<App>.Cleanup();
            }
        }

        private static string QBWinClientUpdateExePath
        {
            get
            {
                // Falls back to the x86 common program files folder when the first lookup returns
                // an empty path.
                string datafolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                if (string.IsNullOrEmpty(datafolder))
                {
                    datafolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                }
                return Path.Combine(datafolder, "Intuit\\QBWinClient", "QBWinClientUpdate.exe");
            }
        }

        public static void OnInitialInstall(Version version)
        {
            string path = System.Reflection.Assembly.GetEntryAssembly().Location;
            string exeName = System.IO.Path.GetFileName(path);
            string serverUrl = ConfigurationManager.AppSettings["ServerUrl"];
            string packageId = ConfigurationManager.AppSettings["PackageID"];

            // Squirrel's manager reads the server URL and package id from app settings, so both
            // keys must be present in the configuration at install time.
            using (var mgr = new UpdateManager(serverUrl, packageId))
            {
                mgr.CreateShortcutsForExecutable(exeName, ShortcutLocation.Desktop, false);

                // Repoints any existing FenriVex.lnk shortcuts at QBWinClient.exe in the folder
                // that holds the installed entry assembly.
                UpdateShortCut(System.IO.Path.GetDirectoryName(path));
            }
        }

        public static void DeleteInstallerFiles()
        {
            try
            {
                var commondesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                // Removes the FenriVex.lnk in the all-users desktop. Any failure in either
                // cleanup step is ignored.
                string filepath = Path.Combine(commondesktopFolder, "FenriVex.lnk");
                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }
            }
            catch { }

            try
            {
                // Deletes the Intuit\Temp folder under the public documents folder recursively,
                // along with everything inside it.
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                string subfolder = Path.Combine(folder, "Intuit", "Temp");
                if (Directory.Exists(subfolder))
                {
                    Directory.Delete(subfolder, true);
                }
            }
            catch { }
        }

        public static void CreateShortcuts()
        {
            string path = System.Reflection.Assembly.GetEntryAssembly().Location;

            // The new shortcut passes the executable's own path as its argument;
            // updateShortcutProperties later clears Arguments when it rewrites the shortcut.
            ShellLink shortCutLink = new ShellLink
            {
                Target = path,
                IconPath = path,
                IconIndex = 0,
                WorkingDirectory = Path.GetDirectoryName(path),
                Description = "QBWinClient",
                Arguments = path
            };

            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var shortcutLocation = Path.Combine(desktop, "FenriVex.lnk");
            shortCutLink.Save(shortcutLocation);
        }

        public static void OnAppUninstall(Version version)
        {
            string path = System.Reflection.Assembly.GetEntryAssembly().Location;
            string exeName = System.IO.Path.GetFileName(path);
            string serverUrl = ConfigurationManager.AppSettings["ServerUrl"];
            string packageId = ConfigurationManager.AppSettings["PackageID"];

            using (var mgr = new UpdateManager(serverUrl, packageId))
            {
                // Removes only the desktop shortcut that Squirrel made for this executable name;
                // the pinned and FenriVex.lnk shortcuts are left as they are.
                mgr.RemoveShortcutsForExecutable(exeName, ShortcutLocation.Desktop);
            }
        }

        public static void OnAppUpdate(Version version)
        {
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // This method is called in the first instance when another instance will be activated
            Bootstrapper.Instance.ActivateSingleInstanceApp();
            // Returning true reports that the forwarded activation was handled; the arguments
            // themselves are not read.
            return true;
        }

        static void CleanPrevInstalledVersion()
        {
            UpdateHelper.Info("Cleaning prev installs...");
            string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            UpdateHelper.Info("AppData path: " + localAppDataPath);

            //Check if multiple versionfolders exists
            var previousVersionFolders = Directory.GetDirectories(Path.Combine(localAppDataPath, "QBWinClient"), "app-*", SearchOption.AllDirectories);
            if (previousVersionFolders.Length == 0) return;


            var exePath = Assembly.GetEntryAssembly().Location;
            UpdateHelper.Info("QBWinClient.exe path: " + exePath);

            //Get the client launching folder name
            var currentDirName = new FileInfo(exePath).Directory.Name;
            UpdateHelper.Info("current folder name: " + currentDirName);

            //Get the client version
            var currentVersion = UpdateHelper.GetVersion(exePath);
            if (currentVersion == null)
            {
                UpdateHelper.Info("QBWinClient.exe version is null");
                return;
            }
            UpdateHelper.Info("QBWinClient.exe current version: " + currentVersion.ToString());

            var versionFolderName = "app-" + currentVersion.ToString();
            if (versionFolderName != currentDirName)
            {
                UpdateHelper.Info(String.Format("Current Directory Name: {0} & Current Version folder name: {1} are not same.", currentDirName, versionFolderName));
                versionFolderName = currentDirName;
            }

            // Delete any app folders that are not the current version
            foreach (var appFolderPath in previousVersionFolders)
            {
                UpdateHelper.Info("Existing folder path: " + appFolderPath);
                string existingFolderName = Path.GetFileName(appFolderPath);
                // Folders are compared by name only, so every candidate with the kept name is
                // skipped and all others are deleted with their contents.
                if (versionFolderName == existingFolderName)
                    continue;

                Directory.Delete(appFolderPath, true);
                UpdateHelper.Info("Deleted: " + appFolderPath);
            }
        }

        public static void UpdateShortCut(string exeDir)
        {
            //update old desktop shortcut
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var shortcutLocationOnDesktop = Path.Combine(desktop, "FenriVex.lnk");
            // Unlike the two pinned updates below, an exception from the desktop shortcut is not
            // caught here and reaches the caller.
            updateShortcutProperties(exeDir, shortcutLocationOnDesktop);

            //update pinned to taskbar
            updatePinnedShortcutTarget(exeDir, "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar");

            //update pinned to startmenu
            updatePinnedShortcutTarget(exeDir, "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\StartMenu");
        }

        /// <summary>
        /// Only the first FenriVex.lnk found under the pinned folder is updated. Errors are
        /// logged and do not stop the other shortcut updates.
        /// </summary>
        static void updatePinnedShortcutTarget(string exeDir, string pinnedLocation)
        {
            try
            {
                var roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string pinnedPath = Path.Combine(roamingAppData, pinnedLocation);
                if (Directory.Exists(pinnedPath))
                {
                    var shortcutFiles = Directory.GetFiles(pinnedPath, "FenriVex.lnk", SearchOption.AllDirectories);
                    if (shortcutFiles != null && shortcutFiles.Length > 0)
                    {
                        var shortcutPath = shortcutFiles[0];
                        updateShortcutProperties(exeDir, shortcutPath);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateHelper.Error("Exception occurred while updating the pin to taskbar shortcut. Message=" + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when the .lnk does not exist. Otherwise it points the shortcut and its icon
        /// at exeDir\QBWinClient.exe, sets the working directory to exeDir, clears the arguments
        /// and saves over the same file.
        /// </summary>
        static void updateShortcutProperties(String exeDir, String lnkFile)
        {
            if (File.Exists(lnkFile))
            {
                ShellLink shortcut = new ShellLink(lnkFile);

                var target = Path.Combine(exeDir, "QBWinClient.exe");
                shortcut.Target = target;
                shortcut.IconPath = target;
                shortcut.IconIndex = 0;
                shortcut.WorkingDirectory = Path.GetDirectoryName(target);
                shortcut.Arguments = string.Empty;
                shortcut.Save();
            }
        }

        /// <summary>
        /// Returns true only when an update was applied, the user chose restart now, and a running
        /// Application exists. Every other path returns false, including no update, the
        /// restart-later choice, or Current being null, so the caller keeps polling.
        /// </summary>
        static async Task<bool> doUpdate(string updatePath, string packageId)
        {
            using (var mgr = new UpdateManager(updatePath, packageId))
            {
                // Check for updates
                var info = await mgr.CheckForUpdate();
                if (info != null)
                {
                    UpdateHelper.Info("Checking if new update available...");

                    //*Get latest release here - its version is the one logged and started*/
                    if (info.ReleasesToApply.Any())
                    {
                        // OrderBy then Last picks the highest version. For pending 1.0.1 and 1.0.2
                        // it picks 1.0.2, whose number is used in the logs, the new folder name
                        // and the notification.
                        var releaseToApply = info.ReleasesToApply.OrderBy(x => x.Version).Last();

                        // Download every pending release, as ApplyReleases applies the whole list
                        // (a chain of delta packages needs each of them).

                        UpdateHelper.Info(String.Format("update available. version: {0}", releaseToApply.Version.Version.ToString()));
                        UpdateHelper.Info(String.Format("Downloading Release. version: {0}", releaseToApply.Version.Version.ToString()));
                        await mgr.DownloadReleases(info.ReleasesToApply);
                        // Apply the downloaded releases
                        UpdateHelper.Info(String.Format("Applying release version: {0} ", releaseToApply.Version.Version.ToString()));
                        await mgr.ApplyReleases(info);
                        // Relaunch our application
                        UpdateHelper.Info(String.Format("Updating App. version: {0} ", releaseToApply.Version.Version.ToString()));
                        await mgr.UpdateApp();

                        // Set new version of exe path
                        App.exeDirPath = Path.Combine(mgr.RootAppDirectory, "app-" + releaseToApply.Version.Version.Major + "." + releaseToApply.Version.Version.Minor + "." + releaseToApply.Version.Version.Build + "." + releaseToApply.Version.Version.Revision);
                        UpdateHelper.Info("Updating existing shortcut on desktop");
                        App.UpdateShortCut(App.exeDirPath);

                        NewUpdateInfo.SetIsNewUpdateCritical(UpdateHelper.IsCritical);
                        NewUpdateInfo.SetNewVersion(releaseToApply.Version.Version.ToString());
                        NewUpdateInfo.SetNewReleaseNotes(UpdateHelper.GetReleaseNotes);
                        // The notification tells the UI that an update is installed. The
                        // RestartNow or RestartLater reply arrives through the handlers registered
                        // in OnStartup.
                        var messageProvider = Bootstrapper.Instance.Container.Resolve<IMessageProvider>();
                        messageProvider.Notify(new NewUpdateInstalledMessage(UpdateHelper.IsCritical));

                        // Blocks this background updater thread until one of the two restart
                        // messages sets its handle. It never times out, so polling stops until the
                        // user answers.
                        if (WaitHandle.WaitAny(App.waitHandles) == 0)
                        {
                            UpdateHelper.Cleanup();
                            if (Current != null)
                            {
                                // Read by OnExit, which relaunches the executable from exeDirPath
                                // after the app closes.
                                Current.Properties.Add("isRestart", true);
                                // This code runs on the updater thread, so the close request is
                                // marshalled to the UI thread and Invoke waits until it has been
                                // sent.
                                Current.Dispatcher.Invoke(() =>
                                {
                                    var msgProvider = Bootstrapper.Instance.Container.Resolve<IMessageProvider>();
                                    CloseMainWindowMessage closeMainWin = new CloseMainWindowMessage();
                                    closeMainWin.MessageData = CloseMainWindowMessage.EventMessage.CloseAppCompletely;
                                    msgProvider.Notify(closeMainWin);
                                });
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    UpdateHelper.Info("No update available");
                }
            }
            return false;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var startWatch = TimeLog.StartWatch();

            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_APPSTART,
                QBDAnalyticsEvent.ACTION_APP_STARTED_LAUNCH);

            // Must run before the Container is resolved below; both the message provider and the
            // restart handlers depend on it.
            Bootstrapper.Instance.Init();

            var msgProvider = Bootstrapper.Instance.Container.Resolve<IMessageProvider>();
            msgProvider.Register<RestartNowMessage>(RestartNowMessage);
            msgProvider.Register<RestartLaterMessage>(RestartLaterMessage);

            // Started after the restart handlers are registered, so a reply to an update
            // notification always has a handler to set the wait handle.
            LaunchUpdaterIfNotRunning();

            // All three sources only report the exception to the crash reporter. None of the
            // handlers marks the exception as handled or observed.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            TimeLog.StopAndLogWatch(startWatch, "App.OnStartup");
        }

        void RestartLaterMessage(RestartLaterMessage obj)
        {
            AutoResetEvent ev = waitHandles[1] as AutoResetEvent;
            ev.Set();
        }

        void RestartNowMessage(RestartNowMessage obj)
        {
            AutoResetEvent ev = waitHandles[0] as AutoResetEvent;
            ev.Set();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Bootstrapper.Instance.Exit();
            // Either flag triggers a relaunch; a missing key gives null, which Convert.ToBoolean
            // turns into false.
            object propSignOut = Application.Current.Properties["isSignOut"];
            object propRestart = Application.Current.Properties["isRestart"];
            if (Convert.ToBoolean(propSignOut) || Convert.ToBoolean(propRestart))
            {
                var exePath = GetExePath();
                // Releases this instance's single-instance registration before starting the new
                // process, so the new process is not treated as a second instance.
                SingleInstance<App>.Cleanup();

                if (File.Exists(exePath))
                {
                    Process.Start(exePath);
                }
            }
            base.OnExit(e);
        }

        private string GetExePath()
        {
            string exeDir = String.Empty;
            // After an update in this session the new app folder is used; otherwise the path comes
            // from UtilityMethods. In both cases QBWinClient.exe is appended with a backslash.
            if (String.IsNullOrEmpty(App.exeDirPath))
            {
                exeDir = UtilityMethods.GetQBWinClientExePath();
            }
            else
            {
                exeDir = App.exeDirPath;
            }
            exeDir += @"\QBWinClient.exe";
            return exeDir;
        }

        private void TaskScheduler_UnobservedTaskException(object sender,
                                                   UnobservedTaskExceptionEventArgs e)
        {
            QBCrashReporter.Instance.ReportCrash(e.Exception, "TaskScheduler_UnobservedTaskException");
        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            QBCrashReporter.Instance.ReportCrash(e.Exception, "Current_DispatcherUnhandledException");
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            QBCrashReporter.Instance.ReportCrash(e.ExceptionObject as Exception, "CurrentDomain_UnhandledException");
        }

        private static void LaunchUpdaterIfNotRunning()
        {
            // As a background thread it does not keep the process alive once the UI closes, even
            // while it sleeps or waits on the restart handles.
            var thread = new Thread(LaunchUpdaterThread) { IsBackground = true };
            thread.Start();
        }

        private static void LaunchUpdaterThread(object obj)
        {
            try
            {
                // A failure here is ignored and polling starts anyway.
                UpdateHelper.Init();
            }
            catch
            {
            }

            try
            {
                // Blocks this thread on the async polling loop, which returns only after a
                // restart-now update.
                AsyncHelpers.RunSync(UpdateApp);
            }
            catch (Exception ex)
            {
                UpdateHelper.Error(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    UpdateHelper.Error(ex.InnerException.ToString());
                }
            }
        }

        public static async Task UpdateApp()
        {
            string updatePath = UpdateHelper.ServerUrl;
            string packageId = ConfigurationManager.AppSettings["PackageID"];
            var pollPeriod = ConfigurationManager.AppSettings["PollingPeriod"];
            // Declared outside the loop, so if a round fails before GetPollingPeriod returns, the
            // period from the previous round is reused for the sleep.
            int? downloadPeriod = null;
            while (true)
            {
                try
                {
                    UpdateHelper.DownloadFiles();
                    downloadPeriod = UpdateHelper.GetPollingPeriod();
                    if (!downloadPeriod.HasValue)
                    {
                        // The server-supplied period takes priority; the PollingPeriod setting is
                        // used only when GetPollingPeriod returns no value.
                        downloadPeriod = Int32.Parse(pollPeriod);
                    }
                    if (await App.doUpdate(updatePath, packageId))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    UpdateHelper.Error("START: UpdateApp crashed...");
                    UpdateHelper.Error("Exception Message:" + ex.Message);
                    UpdateHelper.Error("Inner Exeption: " + ex.InnerException);
                    UpdateHelper.Error("Stack trace:" + ex.StackTrace);
                    UpdateHelper.Error("END: UpdateApp crashed...");
                }
                // Runs after every round that did not end in a restart, whether it succeeded or
                // failed.
                UpdateHelper.Cleanup();
                // The period is in minutes: a value of 30 gives 30 * 1000 * 60 = 1,800,000 ms, or
                // 30 minutes.
                Thread.Sleep(((downloadPeriod ?? Int32.Parse(pollPeriod)) * 1000) * 60); //sleep for specified min
            }
        }

        /// <summary>
        /// Invokes the function repeatedly, waiting the specified period between calls.
        /// </summary>
        public static async Task Periodic(Func<Task> func, TimeSpan period, CancellationToken token)
        {
            while (true)
            {
                // Cancellation is checked only at the start of each round, so a func call already
                // running and the following delay both finish first. A cancelled token then ends
                // the loop with OperationCanceledException.
                token.ThrowIfCancellationRequested();
                await func();
                await Task.Delay(period);
            }
        }
    }
}

/*
 * Checks for and fetches application updates, and also wraps the Win32 call that splits a command
 * line into arguments. DownloadFiles is the entry point: it downloads update.json into
 * Install-Temp, and LoadJson parses it into the shared updateInfo and sets isChecksumOk. When the
 * checksum passes, IsUpdateRequired compares the manifest version with the installed executable's
 * assembly version. config.json is then fetched from a server folder named after either the
 * manifest version or the installed version. Only when an update is required does
 * DownloadGlobalEntities fetch GlobalEntities.json and its category files. Logging goes through
 * Trace, and Info or Error run Init once to attach a file listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using Microsoft.Shell;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Newtonsoft.Json;
using System.Configuration;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Splits a command line the way the shell does. The returned block is an array of numArgs
        /// string pointers; the finally block frees it with LocalFree on success and on failure
        /// alike.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                Int32 numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A null block means the shell call failed, so no pointers can be read.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // Element i sits i pointer-widths into the block, e.g. offset 16 for i = 2 in
                    // a 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}

namespace Intuit.FenriVex.QBOWinClient.QBWinClient
{
    public static class UpdateHelper
    {
        public const string UPDATE_JSON = "update.json";
        public const string defaultServerUrl = "https://downloads.example/qbowinclient/download";
        public const string MENU_XML = "QBMenuDetails.xml";
        public const string CONFIG_JSON = "config.json";
        public const string QB_WIN_CLIENT_EXE = "QBWinClient.Exe";
        public const string QBWINCLIENT = "QBWinClient";
        public const string QBWINCLIENTSUBPROC = "QBOWinsubproc";
        public const string QB_WIN_SETUP_EX_EXE = "QBWinSetupEx.exe";
        public const string QB_WIN_SETUP_EXE = "QBWinSetup.exe";
        public const string FENRIVEX_CLIENT_MSI = "FenrivexClient.msi";
        public const string INTUIT_FENRIVEX_CLIENT = "Intuit\\FenriVex Client";
        public const string INSTALL_ERROR_FILE = "install.err";
        
        /// <summary>
        /// Passed to GetServerConfigPath by the global-entities code so that, once a manifest is
        /// loaded, server paths use the manifest's version folder.
        /// </summary>
        static bool SERVERURL_VERSION_REQUIRED = true;
        /// <summary>
        /// Set by Init so that Info and Error attach the log listener only on their first call.
        /// </summary>
        public static bool bInit = false;
        /// <summary>
        /// Manifest from the last DownloadFiles call, or null before one succeeds; read by the
        /// notification, critical, release-notes and polling members.
        /// </summary>
        public static UpdateInfo updateInfo = null;
        /// <summary>
        /// Written as a side effect of LoadJson; DownloadFiles compares versions only when it is
        /// true.
        /// </summary>
        public static bool isChecksumOk = false;
        public static bool isInstall = false;
        public static int? UpdateFrequency = 30;
        #region Download Global Entities related functions

        // Download global entities files after UpdateRequired check. Needed for all install scenarios like Inital/fresh, offline or Update sceanrios 
        private static void DownloadGlobalEntities()
        {
            // The server copy goes to the same local file, so the local version must be read
            // before the download overwrites it.
            string globalEntitiesPath = Path.Combine(GetServerConfigPath(SERVERURL_VERSION_REQUIRED), @"GlobalEntities.json");
            string localGlobalEntitiesPath = Path.Combine(LocalConfigPath, @"GlobalEntities.json");

            Dictionary<string, object> localGlobalEntitiesDict = ParseGlobalEntitiesJson(localGlobalEntitiesPath);
            int localAppDataVersion = GetGlobalEntitiesVersion(localGlobalEntitiesDict);

            bool JSONDnwldSuccess = Download(globalEntitiesPath, localGlobalEntitiesPath);

            if (JSONDnwldSuccess)
            {
                Dictionary<string, object> serverGlobalEntitiesDict = ParseGlobalEntitiesJson(localGlobalEntitiesPath);
                int serverAppDataVersion = GetGlobalEntitiesVersion(serverGlobalEntitiesDict);

                // Example: local version 3 and server version 5 fetch the category files; equal
                // versions fetch nothing. A missing or unreadable local file gives 0, so any
                // positive server version wins.
                if (serverAppDataVersion > localAppDataVersion)
                {
                    DownloadRequiredGlobalEntities(serverGlobalEntitiesDict);
                }
            }
        }

        private static int GetGlobalEntitiesVersion(Dictionary<string, object> globalEntitiesDict)
        {
            // Only a JSON string is accepted. A numeric "version" value deserializes as a number,
            // the cast yields null, and TryParse leaves the result at 0.
            string version = GetInfoForCategory<string>(globalEntitiesDict, "version");
            int globalEntitiesVersion = 0;
            Int32.TryParse(version, out globalEntitiesVersion);
            return globalEntitiesVersion;
        }

        //Downloading all files related to GlobalEntities Json
        private static void DownloadRequiredGlobalEntities(Dictionary<string, object> globalEntitiesDict)
        {
            DownloadRequiredGlobalEntitiesCategory(globalEntitiesDict, "Menus", "Menus");
            // Resource entries are stored under Resources\Strings, both on the server and locally.
            string stringsDir = Path.Combine("Resources", "Strings");
            DownloadRequiredGlobalEntitiesCategory(globalEntitiesDict, "Resources", stringsDir);
            DownloadRequiredGlobalEntitiesCategory(globalEntitiesDict, "HelpPdfs", "HelpPdfs");
        }

        //Downloading all files in a particular category
        private static void DownloadRequiredGlobalEntitiesCategory(Dictionary<string, object> globalEntitiesDict, string category, string categoryDirectory)
        {
            ArrayList entriesOnServer = GetInfoForCategory<ArrayList>(globalEntitiesDict, category);
            if (entriesOnServer != null && entriesOnServer.Count > 0)
            {
                string categoryDirLocalPath = Path.Combine(QBWinClientDocumentPath, categoryDirectory);
                if (!Directory.Exists(categoryDirLocalPath))
                {
                    Directory.CreateDirectory(categoryDirLocalPath);
                }
                foreach (string entry in entriesOnServer)
                {
                    // Server and local paths mirror each other: the same category directory and
                    // entry name under the version folder and under the documents folder.
                    string entryPath = Path.Combine(GetServerConfigPath(SERVERURL_VERSION_REQUIRED), categoryDirectory, entry);
                    string localPath = Path.Combine(QBWinClientDocumentPath, categoryDirectory, entry);
                    // Entry names come from downloaded JSON, so one like "..\x" could resolve
                    // outside the category folder; such entries are logged and skipped.
                    if (!IsInsideDirectory(categoryDirLocalPath, localPath))
                    {
                        Trace.TraceError(string.Format("Skipping entry outside of category folder - {0}", entry));
                        continue;
                    }
                    Download(entryPath, localPath);
                }
            }
        }

        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // The trailing separator stops a sibling such as "Menus2" from matching base "Menus".
            // For example, with base C:\D\Menus, the path C:\D\Menus\..\Other\a.xml resolves to
            // C:\D\Other\a.xml and is rejected.
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        //Parse the Global Entities Json file and read it in a Dictionary
        private static Dictionary<string, object> ParseGlobalEntitiesJson(string jsonFilename)
        {
            // Any read or parse failure is logged and yields an empty dictionary, so callers then
            // see version 0 and no entries.
            Dictionary<string, object> globalEntitiesDict = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(jsonFilename))
            {
                try
                {
                    string readEntireFile = File.ReadAllText(jsonFilename);
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    globalEntitiesDict = jsonSerializer.Deserialize<Dictionary<string, object>>(readEntireFile);
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("GlobalEntitiesHelper::ParseGlobalEntitiesJson(), Suppressing Exception with message=" + ex.Message + ", Unable to read the json File:" + jsonFilename);
                }
            }

            return globalEntitiesDict;
        }

        /// <summary>
        /// Returns null when the dictionary is null, the key is absent, or the value is not of type
        /// T.
        /// </summary>
        private static T GetInfoForCategory<T>(Dictionary<string, object> dictionary, string category) where T : class
        {
            return
                dictionary == null
                    ? null
                    : dictionary.Keys.Contains(category)
                          ? dictionary.Where(entry => entry.Key == category).First().Value as T
                          : null;
        }
        #endregion Download Global Entities related functions
        /// <summary>
        /// Creates the log folder under roaming AppData and removes any Install-Temp left from an
        /// earlier run. It then attaches a date-stamped file listener with auto-flush, so every
        /// later Trace call is written to QBWinClientUpdate.log.
        /// </summary>
        public static void Init()
        {
            string logDir = Path.Combine(QBWinClientAppDataPath, "Log");
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            string logPath = Path.Combine(logDir, "QBWinClientUpdate.log");
            if (Directory.Exists(LocalInstallPath))
            {
                Directory.Delete(LocalInstallPath, true);
            }

            TextWriterTraceListener tw = new TextWriterTraceListener(logPath);

            tw.TraceOutputOptions = TraceOptions.DateTime;
            Trace.Listeners.Add(tw);
            Trace.AutoFlush = true;
            bInit = true;
        }

        public static void Cleanup()
        {
            if (Directory.Exists(LocalInstallPath))
            {
                Directory.Delete(LocalInstallPath, true);
            }
        }
        public static void Info(string val)
        {
            if (!bInit)
            {
                Init();
            }

            Trace.TraceInformation(val);
        }

        public static void Error(string val)
        {
            if (!bInit)
            {
                Init();
            }
            Trace.TraceError(val);
        }

        /// <summary>
        /// A null updateInfo or an absent ShowNotification value both throw inside the try, and
        /// both are reported as false.
        /// </summary>
        private static bool IsShowNotification
        {
            get
            {
                bool returnValue;
                try
                {
                    returnValue = updateInfo.ShowNotification.Value;
                }
                catch (Exception)
                {
                    returnValue = false;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Returns null, after logging, when no manifest has been loaded.
        /// </summary>
        public static string GetReleaseNotes
        {
            get
            {
                try
                {
                    return updateInfo.ReleaseNotes;
                }
                catch (Exception ex)
                {
                    Error(ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        Error(ex.InnerException.ToString());
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// As with IsShowNotification, a missing manifest or a missing Critical value yields false.
        /// </summary>
        public static bool IsCritical
        {
            get
            {
                bool returnValue;
                try
                {
                    returnValue = updateInfo.Critical.Value;
                }
                catch (Exception)
                {
                    returnValue = false;
                }


                return returnValue;
            }
        }
        private static string QBWinClientAppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Intuit\\QBWinClient");
            }
        }

        /// <summary>
        /// The configured URL is used only when it is non-empty and its checksum equals the
        /// ServerUrlChecksum app setting. Otherwise the built-in default is returned.
        /// </summary>
        public static string ServerUrl
        {
            get
            {
                string strChecksum = ConfigurationManager.AppSettings["ServerUrlChecksum"];
                string url = ConfigurationManager.AppSettings["ServerUrl"];

                if (string.IsNullOrEmpty(url))
                {
                    return defaultServerUrl;
                }
                
                if (strChecksum ==  Intuit.FenriVex.QBOWinClient.Common.Utility.Checksum.GetChecksum(url))
                {
                    return url;
                }

                return defaultServerUrl;
            }
        }

        private static string GetServerConfigPath(bool bUpdateRequired = false)
        {
            string version = null;
            if (updateInfo != null && bUpdateRequired != false)
            {
                version = updateInfo.Version;
            }
            else
            {
                version = GetVersion(GetPath()).ToString();
            }
            return Path.Combine(ServerUrl, version);
        }

        private static string QBWinClientTempPath
        {
            get
            {
                // Relies on the TEMP environment variable of the current process.
                return Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "Intuit\\FenriVex\\QBWinSetupEx");
            }
        }

        private static string LocalInstallPath
        {
            get
            {
                return Path.Combine(QBWinClientDocumentPath, "Install-Temp");
            }
        }

        private static string LocalConfigPath
        {
            get
            {
                return Path.Combine(QBWinClientDocumentPath, "Config");
            }
        }

        private static string QBWinSetupExePath
        {
            get
            {
                return Path.Combine(QBWinClientTempPath, QB_WIN_SETUP_EXE);
            }
        }

        /// <summary>
        /// Null until a manifest has been loaded.
        /// </summary>
        public static int? GetPollingPeriod()
        {
            if (updateInfo != null)
            {
                return updateInfo.PollIntervalInMinutes;
            }

            return null;
        }
        /// <summary>
        /// Returns false if any step throws, for example when update.json is missing or malformed.
        /// Individual download failures inside Download are only logged and do not change the
        /// result.
        /// </summary>
        public static bool DownloadFiles()
        {
            // Clearing first means a manifest from an earlier call is not used if this run fails
            // before parsing.
            updateInfo = null;
            try
            {
                if (!Directory.Exists(QBWinClientDocumentPath))
                {
                    Directory.CreateDirectory(QBWinClientDocumentPath);
                }

                if (!Directory.Exists(LocalInstallPath))
                {
                    Directory.CreateDirectory(LocalInstallPath);
                }

                if (!Directory.Exists(LocalConfigPath))
                {
                    Directory.CreateDirectory(LocalConfigPath);
                }

                string serverFullPath = Path.Combine(ServerUrl, UPDATE_JSON);
                string localUpdateJsonPath = Path.Combine(LocalInstallPath, UPDATE_JSON);

                Download(serverFullPath, localUpdateJsonPath);
                updateInfo = LoadJson(localUpdateJsonPath);

                bool bUpdateRequired = false;

                if (updateInfo != null)
                {
                    // Without a valid checksum bUpdateRequired stays false, so config.json comes
                    // from the installed version's folder and no global entities are fetched.
                    if (isChecksumOk)
                    {
                        // Throws for a version string that is not in dotted numeric form; the
                        // catch below then returns false.
                        Version lastVersion = new Version(updateInfo.Version);

                        bUpdateRequired = IsUpdateRequired(lastVersion, null);
                    }
                }

                // config.json comes from the new version's folder when an update is required,
                // otherwise from the installed version's folder.
                string serverConfigPathUri = Path.Combine(GetServerConfigPath(bUpdateRequired), CONFIG_JSON);
                string localConfigJsonPath = Path.Combine(LocalConfigPath, CONFIG_JSON);

                Download(serverConfigPathUri, localConfigJsonPath);
 
                //config.json is present with update patch. Any updates needed for Global Entities will be done 
                //after UpdateRequired check is conclusive
                if (bUpdateRequired)
                {
                    DownloadGlobalEntities();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return false;
        }

        private static string QBWinClientDocumentPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Intuit\\QBWinClient");
            }
        }

        /// <summary>
        /// Overwrites localPath with the remote file. An invalid URL or any network or IO failure
        /// is logged and reported as false instead of throwing.
        /// </summary>
        private static bool Download(string url, string localPath)
        {
            try
            {
                Trace.TraceInformation(string.Format("Downloading - {0}", url));
                Uri finalUrl = new Uri(url);
                using (WebClient updater = new WebClient())
                {
                    updater.DownloadFile(finalUrl, localPath);
                }
                Trace.TraceInformation("Download Completed.");
                return true;
            }
            catch (Exception fe)
            {
                Trace.TraceError(string.Format("Download failed - {0}", fe.Message));
            }
            return false;
        }

        /// <summary>
        /// Reading the marker consumes it: the file is deleted, so a failed install is reported
        /// only once.
        /// </summary>
        public static bool WasInstallError()
        {
            Trace.TraceInformation("Checking if Last installation was successful or not...");
            string path = Path.Combine(QBWinClientDocumentPath, INSTALL_ERROR_FILE);

            if (File.Exists(path) == false)
            {
                Trace.TraceInformation("Last Installation was successful.");
                return false;
            }

            Trace.TraceInformation("Last Installation was unsuccessful");
            File.Delete(path);
            return true;
        }

        public static bool IsUpdateRequired(Version version, Version prevVerion)
        {
            Trace.TraceInformation("Checking if new update is available...");

            if (version == null)
            {
                Trace.TraceInformation("Server version is null. Can't download patch from Server");
                return false;
            }

            Version curVer = GetVersion(GetPath());

            if (curVer == null)
            {
                Trace.TraceInformation("User has perhaps uninstalled FenriVex.");
                Environment.Exit(1);
                return false;
            }

            if (WasInstallError())
            {
                return true;
            }

            Trace.TraceInformation("Current Version - {0}", curVer.ToString());
            Trace.TraceInformation("New Version - {0}", version.ToString());

            if (curVer.CompareTo(version) < 0)
            {
                Trace.TraceInformation("New update is available.");
                return true;
            }

            Trace.TraceInformation("New update is not available.");
            return false;
        }

        /// <summary>
        /// Full path of the installed executable, from the install directory reported by
        /// UtilityMethods.
        /// </summary>
        static string GetPath()
        {
            string exePath = UtilityMethods.GetQBWinClientExePath();
            return Path.Combine(exePath, QB_WIN_CLIENT_EXE);
        }

        /// <summary>
        /// Besides returning the manifest, this sets isChecksumOk from the raw text. The JSON must
        /// be an object with an "UpdateInfo" key; otherwise the dictionary indexer throws.
        /// </summary>
        public static UpdateInfo LoadJson(string path)
        {
            Trace.TraceInformation("Loading - {0}", path);

            using (StreamReader jsonTextReader = new StreamReader(path))
            {
                string jsonString = jsonTextReader.ReadToEnd();
                isChecksumOk = Checksum.GenerateChecksumFromJsonContent(jsonString).IsChecksumOk;
                Dictionary<string, UpdateInfo> data = JsonConvert.DeserializeObject<Dictionary<string, UpdateInfo>>(jsonString);
                return data["UpdateInfo"];
            }
        }

        /// <summary>
        /// Loads the assembly from its bytes to read its version. A missing file or a file that is
        /// not a .NET assembly gives null.
        /// </summary>
        public static Version GetVersion(string path)
        {
            Trace.TraceInformation(string.Format("GetVersion - {0}", path));
            Assembly asm = null;
            try
            {
                asm = Assembly.Load(File.ReadAllBytes(path));
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                return null;
            }
            
            if (null == asm)
            {
                return null;
            }
            return asm.GetName().Version;
        }
    }

    /// <summary>
    /// Shape of the "UpdateInfo" object in update.json as deserialized by Json.NET. The nullable
    /// members stay null when a field is absent, which the guarded getters in UpdateHelper turn
    /// into false.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Dotted version string that DownloadFiles passes to System.Version and
        /// GetServerConfigPath uses as a folder name.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        public string Extractor
        {
            get;
            set;
        }

        public int? PollIntervalInMinutes
        {
            get;
            set;
        }

        public DateTime? ReleaseDate
        {
            get;
            set;
        }

        public bool? Critical
        {
            get;
            set;
        }

        public bool? ShowNotification
        {
            get;
            set;
        }

        public string ReleaseNotes
        {
            get;
            set;
        }
    }
}

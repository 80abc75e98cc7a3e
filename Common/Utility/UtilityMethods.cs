using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    public static class UtilityMethods
    {
        private const int LOGPIXELSX = 88;

        /// <summary>
        /// Display scale of the primary screen; the description is the value reported to
        /// analytics.
        /// </summary>
        public enum SystemDPI
        {
            [Description("100%")]
            Percent100,
            [Description("125%")]
            Percent125,
            [Description("150%")]
            Percent150,
            [Description("200%")]
            Percent200
        }

        public enum QBOWebEnv
        {
            Prod,
            QA,
            E2E
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Folder of the running executable, without a trailing separator.
        /// </summary>
        public static string GetQBWinClientExePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Intuit\QBWinClient under the public documents folder, as UpdateHelper writes there. Not
        /// created here.
        /// </summary>
        public static string GetQBWinClientDocumentPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Intuit", "QBWinClient");
        }

        /// <summary>
        /// %APPDATA%\Intuit\QBWinClient, created if missing, ending with a separator so that
        /// callers can append to it.
        /// </summary>
        public static string GetQBWinClientUserAppDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Intuit", "QBWinClient");
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The name the system user is known by on the network, DOMAIN\user.
        /// </summary>
        public static string GetSysUserNameNetwork()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// Version of the running program's assembly, e.g. 1.2.3.4.
        /// </summary>
        public static string GetProductVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool IsNetworkConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Horizontal DPI of the screen mapped to the nearest scale below it: under 120 is 100%,
        /// under 144 is 125%, under 192 is 150%, above that 200%. Where the screen cannot be
        /// asked (no user32), 100%.
        /// </summary>
        public static SystemDPI GetSystemDPI()
        {
            int dpi = 96;
            try
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                if (hdc != IntPtr.Zero)
                {
                    dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                    ReleaseDC(IntPtr.Zero, hdc);
                }
            }
            catch (Exception)
            {
            }

            if (dpi >= 192)
            {
                return SystemDPI.Percent200;
            }
            if (dpi >= 144)
            {
                return SystemDPI.Percent150;
            }
            if (dpi >= 120)
            {
                return SystemDPI.Percent125;
            }
            return SystemDPI.Percent100;
        }

        /// <summary>
        /// The Description of an enum value, or its name when it has none.
        /// </summary>
        public static string GetStringValueOfEnum(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field != null ? (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) : null;
            return description != null ? description.Description : value.ToString();
        }

        /// <summary>
        /// "Debug" for a debug build of the client, "Release" otherwise.
        /// </summary>
        public static string GetBuildType()
        {
#if DEBUG
            return "Debug";
#else
            return "Release";
#endif
        }

        /// <summary>
        /// Environment of the QboBaseUrl setting's host: E2E or QA when the host names it, Prod
        /// otherwise (also when the setting is missing).
        /// </summary>
        public static QBOWebEnv GetCurrentQBOWebEnvironmentFromQBOBaseUrl()
        {
            Uri baseUri;
            string baseUrl = ConfigurationManager.AppSettings["QboBaseUrl"];
            if (!string.IsNullOrEmpty(baseUrl) && Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri))
            {
                string host = baseUri.Host.ToLowerInvariant();
                if (host.Contains("e2e"))
                {
                    return QBOWebEnv.E2E;
                }
                if (host.Contains("qa"))
                {
                    return QBOWebEnv.QA;
                }
            }
            return QBOWebEnv.Prod;
        }

        /// <summary>
        /// The QboEnvironment setting (any case); Prod when it is missing, QA when it names no
        /// known environment.
        /// </summary>
        public static QBOWebEnv GetCurrentQBOWebEnvironmentFromQBOEnvironment()
        {
            QBOWebEnv env;
            string environment = ConfigurationManager.AppSettings["QboEnvironment"];
            if (string.IsNullOrWhiteSpace(environment))
            {
                return QBOWebEnv.Prod;
            }
            if (Enum.TryParse(environment.Trim(), true, out env))
            {
                return env;
            }
            return QBOWebEnv.QA;
        }

        /// <summary>
        /// HelpPdfs\name.locale.pdf in the documents folder, where the updater puts the help PDFs
        /// (e.g. FAQs.fr-ca.pdf), else the unlocalized HelpPdfs\name.pdf; empty when neither exists.
        /// </summary>
        public static string GetLocalizedPdfFilePath(string fileName, string locale)
        {
            string folder = Path.Combine(GetQBWinClientDocumentPath(), "HelpPdfs");
            if (!string.IsNullOrEmpty(locale))
            {
                string localized = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + "." + locale + Path.GetExtension(fileName));
                if (File.Exists(localized))
                {
                    return localized;
                }
            }

            string unlocalized = Path.Combine(folder, fileName);
            return File.Exists(unlocalized) ? unlocalized : string.Empty;
        }

        /// <summary>
        /// Opens the file in the application the system associates with it.
        /// </summary>
        public static void OpenFileWithAssociatedApplication(string filePath)
        {
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        /// <summary>
        /// Opens the URL in the system's default browser; false when that could not be started.
        /// </summary>
        public static bool OpenUrlInExternalBrowser(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Analytics segments describing a crash: its message and stack trace.
        /// </summary>
        public static Dictionary<string, object> GetAppCrashSegment(string message, string stackTrace)
        {
            return new Dictionary<string, object>
            {
                { "ErrorMessage", message },
                { "StackTrace", stackTrace }
            };
        }
    }
}

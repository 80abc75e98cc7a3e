/*
 * Builds the process-wide Strings table from JSON resource files. Initialize first loads the base
 * file, then overlays a locale file on top of it. LoadStringResourcesFromFile chooses which copy
 * of a file to read, and ReadStringResources parses that file. A missing file yields null and an
 * unreadable one yields an empty map, so neither leaves Strings half-filled by an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    using System.Diagnostics;
    using System.Web.Script.Serialization;

    using Common;
    using Common.Logging;
    using Common.Utility;
    using static Common.LocaleResources;

    public class LocalizationManager
    {
        private static ILogService logService = new FileLogService(typeof(LocalizationManager));
        /// <summary>
        /// The directory paths are computed once, when the type is first used.
        /// </summary>
        private static string publicDocumentsResourcesDirectory = Path.Combine(UtilityMethods.GetQBWinClientDocumentPath(), "Resources", "Strings");
        private static string installedResourcesDirectory = Path.Combine(UtilityMethods.GetQBWinClientExePath(), "Resources", "Strings");

        public static void Initialize(string locale)
        {
            Stopwatch watch = TimeLog.StartWatch();

            // Clearing first means the Add calls below cannot meet an existing key. Keys inside
            // one deserialized dictionary are already unique.
            Strings.Clear();
            Dictionary<string, string> keyValuePairs = LoadStringResourcesFromFile("");
            if (keyValuePairs != null && keyValuePairs.Count > 0)
            {
                keyValuePairs.ToList().ForEach(x => Strings.Add(x.Key, x.Value));
            }

            // Whitespace-only locales are skipped, leaving only the base strings.
            if (!String.IsNullOrWhiteSpace(locale))
            {
                keyValuePairs = LoadStringResourcesFromFile(locale);
                if (keyValuePairs != null && keyValuePairs.Count > 0)
                {
                    // The indexer replaces base values and adds keys that only the locale has. For
                    // example, a locale file defining "Title" overrides the base "Title".
                    keyValuePairs.ToList().ForEach(x => Strings[x.Key] = x.Value);
                }
            }
            TimeLog.StopAndLogWatch(watch, "LocalizationManager.Initialize");
         }

        private static Dictionary<string, string> LoadStringResourcesFromFile(string locale)
        {
            Dictionary<string, string> keyValuePairs = null;
            // For example, "" maps to "Resources.json" and "fr-CA" maps to "Resources.fr-CA.json".
            string resourceJsonFilename = (locale == "") ? "Resources.json" : "Resources." + locale + ".json";
            string publicDocumentsPath = Path.Combine(publicDocumentsResourcesDirectory, resourceJsonFilename);

            // A copy under the public documents path fully shadows the installed copy. The two
            // files are not merged.
            if (File.Exists(publicDocumentsPath))
            {
                keyValuePairs = ReadStringResources(publicDocumentsPath);
            }
            else
            {
                string exeDirectoryPath = Path.Combine(installedResourcesDirectory, resourceJsonFilename);
                if (File.Exists(exeDirectoryPath))
                {
                    keyValuePairs = ReadStringResources(exeDirectoryPath);
                }
                else
                {
                    // Returns null when neither location has the file, and callers check for null.
                    logService.Info("LocalizationManager::Initialize(), File Not Exists: default resource File:" + exeDirectoryPath);
                }
            }
            return keyValuePairs;
        }

        private static Dictionary<string, string> ReadStringResources(string resourceJsonFilename)
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string,string>();
            if (!String.IsNullOrEmpty(resourceJsonFilename))
            {
                // Read and parse errors are logged and swallowed. The caller then gets the empty
                // dictionary created above.
                try
                {
                    string json = File.ReadAllText(resourceJsonFilename);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    keyValuePairs = serializer.Deserialize<Dictionary<string, string>>(json);
                }
                catch (Exception ex)
                {
                    logService.Error("LocalizationManager::ReadStringResources(), Suppressing Exception with message=" + ex.Message + ", Unable to read the resource File:" 
                        + resourceJsonFilename);
                }
            }
            return keyValuePairs;
        }
    }
}

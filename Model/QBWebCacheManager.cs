/*
 * Decides for each web request whether its response may be cached or served from disk, and manages
 * cache folders kept per account and realm under the user's app-data path. Initialize loads the
 * domain lists, the regex and substring patterns, the enable flags and the expiry and delete
 * intervals from configuration into static dictionaries. SetAuthParams then records the account
 * and realm and clears the data cache. ShouldCacheThisRequest runs each request through these
 * patterns, and a POST that matches no refresh pattern clears the data cache and notifies
 * listeners. ShouldUseCachedResponse looks for a hashed file name and applies the expiry interval
 * only to data files, while wipes go through ClearCacheRequest, which retries with growing pauses.
 */
namespace Intuit.FenriVex.QBOWinClient.Model
{
    using System;
    using System.Collections.Generic;
    using System.Json;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Intuit.FenriVex.BizLogic.Security;
    using Intuit.FenriVex.QBOWinClient.Common;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;
    using Intuit.FenriVex.QBOWinClient.Common.Messages;
    using Intuit.FenriVex.QBOWinClient.Common.Utility;
    using Intuit.FenriVex.QBOWinClient.Features.Analytics;
    using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
    using System.Text.RegularExpressions;

    public static class QBWebCacheManager
    {
        /// <summary>
        /// Options 1 and 3 clear the same cache files as 0 and 2; the cache manager holds no
        /// database of its own.
        /// </summary>
        public enum ClearCacheOptions
        {
            ALLCACHEFILESEXCLUDINGDB = 0,
            ALLCACHEFILESINCLUDINGDB = 1,
            CURRENTREALMCOMPLETECACHEEXCLUDINGDB = 2,
            CURRENTREALMCOMPLETECACHEINCLUDINGDB = 3,
            CURRENTREALMDATACACHEONLY = 4
        }

        private static readonly object webCacheManagerLockInstance = new object();
        /// <summary>
        /// Seconds after a data file's last write during which ShouldUseCachedResponse still
        /// accepts it. A failed parse in GetCacheConfigData restores this same 120.
        /// </summary>
        private static uint cacheExpireTimeInterval = 120;
        /// <summary>
        /// Seconds of inactivity, judged by the newest file directly in the UI cache folder, after
        /// which SetupBrowserCachePathForCurrentUserRealm empties both cache folders; 1296000
        /// seconds is 15 days.
        /// </summary>
        private static ulong cacheDeleteTimeInterval = 1296000;
        /// <summary>
        /// Initialize fills these pattern dictionaries once, and they are read afterwards without a
        /// lock. Only the values are matched, except in the UI dictionary, where keys containing
        /// HOMEPAGE select the home page substrings.
        /// </summary>
        private static Dictionary<string, string> qboUICachePatterns = new Dictionary<string, string>(); 
        private static Dictionary<string, string> qboDataCachePatterns = new Dictionary<string, string>();  
        private static Dictionary<string, string> qboDataCacheVersionedPatterns = new Dictionary<string, string>();
        private static Dictionary<string, string> qboCacheDomains = new Dictionary<string, string>();
        private static Dictionary<string, string> qboRefreshExcludePatterns = new Dictionary<string, string>();
        private static Dictionary<string, string> qboExcludeCachePatterns = new Dictionary<string, string>();
        /// <summary>
        /// Guards only the configuration load in Initialize; folder deletion and path setup use
        /// webCacheManagerLockInstance instead.
        /// </summary>
        private static readonly object webCacheManagerConfigDictLockInstance = new object();

        private static ILogService logService = new FileLogService(typeof(QBWebCacheManager));
        private static QBWebCacheHelper cacheHelper = null;
        private static IMessageProvider messageProvider = null;

        /// <summary>
        /// Built as &lt;appdata&gt;&lt;AuthID&gt;\&lt;RealmID&gt;\QBOCache\ and kept ending in a
        /// separator, because file names are appended to it directly.
        /// </summary>
        private static string browserUICachePath = string.Empty;
        /// <summary>
        /// Always browserUICachePath plus QBOServices and a separator, so the data folder is a
        /// subfolder of the UI folder. A UI wipe with includeFolders false therefore empties it
        /// too, through the recursion in DeleteDirectory.
        /// </summary>
        private static string browserServicesCachePath = string.Empty;


        /// <summary>
        /// GetCacheConfigData seeds this from configuration; SetAuthParams then sets it from
        /// whether the services folder exists.
        /// </summary>
        private static bool IsWebViewCacheEnabled { get; set; }
        private static bool ExcludePostRequestsFromCaching { get; set; }
        private static bool AppIsSwitchingCompany { get; set; }
        private static string AuthID { get; set; }
        private static string RealmID { get; set; }
        private static string CurrentFenriVexVersion { get; set; }
        private static string PreviousFenriVexVersion { get; set; }
        /// <summary>
        /// To clear the QBDT 14.0 cache type requests 
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public static bool ClearCacheRequest(ClearCacheOptions option)
        {
            bool returnVal = false;
            int retryNumber = 0;
            // Makes at most four attempts. Attempts one to three sleep 100, 200 and 300 ms after a
            // failure, and a fourth failure logs and exits, so a persistent failure blocks the
            // caller for about 600 ms before returning false.
            do
            {
                retryNumber++;//very first attempt also a retryNumber only
                returnVal = ClearCache(option);
                if (!returnVal && retryNumber > 3)
                {
                    logService.Error("QBWebCacheManager::ClearCacheRequest(), Unable to clear cache even after 4 retry attempts");
                    break;
                }
                if (!returnVal)
                {
                    System.Threading.Thread.Sleep(retryNumber * 100);
                }

            } while (!returnVal);

            return returnVal;
        }

        /// <summary>
        /// Clear The Cache
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        private static bool ClearCache(ClearCacheOptions option)
        {
            // Starts true, so an unhandled option still reports success and does not trigger a
            // retry; a caught exception reports failure.
            bool resultVal = true;
            try
            {
                // Options 0 and 1 wipe every account folder, options 2 and 3 empty the current
                // realm's folders, and option 4 empties only the services folder.
                switch (option)
                {
                    case ClearCacheOptions.ALLCACHEFILESEXCLUDINGDB:
                    case ClearCacheOptions.ALLCACHEFILESINCLUDINGDB:
                        {
                            // UserSignOut - Keep Only last used AuthID and RealmID 
                            //Wipe out all stale Caches - which do not belong to currently signed in user. ( Ignore current user in REALM switch scenario )
                            resultVal = WipeOutAllQBOCacheFolders();

                            // Runs after the wipe and outside its lock, recreating the empty UI
                            // and services folders for the current account and realm.
                            SetupBrowserCachePathForCurrentUserRealm();

                            break;
                        }
                    case ClearCacheOptions.CURRENTREALMCOMPLETECACHEEXCLUDINGDB:
                    case ClearCacheOptions.CURRENTREALMCOMPLETECACHEINCLUDINGDB:
                        {
                            // Passing false deletes files but keeps the realm's folder tree, which
                            // WipeOutCurrentRealmQBOCacheFolders then checks again through path
                            // setup.
                            resultVal = WipeOutCurrentRealmQBOCacheFolders(false);
                        }
                        break;

                    case ClearCacheOptions.CURRENTREALMDATACACHEONLY:
                        {
                            resultVal = WipeOutQBOCurrentCacheDataFolder();
                            break;
                        }
                    default:
                        {
                            logService.Error("QBWebCacheManager::ClearCache(), Unknown Cache clear Option: " + option);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerModel.HandleModelException(ex, "QBWebCacheManager");
                resultVal = false;
            }
            return resultVal;
        }

        /// <summary>
        /// Deletes the Data Cache Folder: logged in user's cache data
        /// </summary>
        /// <returns></returns>
        private static bool WipeOutQBOCurrentCacheDataFolder()
        {
            // Without both IDs there is no folder to target. The false result makes
            // ClearCacheRequest retry the full four times.
            if (string.IsNullOrEmpty(AuthID) || string.IsNullOrEmpty(RealmID))
            {
                return false;
            }
            lock (webCacheManagerLockInstance)
            {
                // Points the path at the current account and realm, and creates the folders if
                // needed; a stale cache may already be emptied here.
                SetupBrowserCachePathForCurrentUserRealm();
                if (!string.IsNullOrEmpty(browserServicesCachePath))
                {
                    // Files only, so the folder itself stays in place for later writes.
                    DeleteDirectory(browserServicesCachePath, false);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes every subfolder of the app-data path, including the current account's folder. It
        /// reports success whenever the path string is non-empty, even if the folder is absent.
        /// </summary>
        private static bool WipeOutAllQBOCacheFolders()
        {
            string cachePath = UtilityMethods.GetQBWinClientUserAppDataPath();
            bool retVal = false;
            lock (webCacheManagerLockInstance)
            {
                if (!string.IsNullOrEmpty(cachePath))
                {
                    string[] userCacheFolders = GetAuthIDCacheFolders(cachePath);
                    if (userCacheFolders != null)
                    {
                        foreach (string item in userCacheFolders)
                        {
                            // Matches on the full path and is case-sensitive, so only folders
                            // whose names end exactly in Log are kept.
                            if (!item.EndsWith("Log"))
                            {
                                DeleteDirectory(item, true);
                            }
                        }
                    }
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null rather than an empty array when the folder is missing, so callers must
        /// check for null.
        /// </summary>
        private static string[] GetAuthIDCacheFolders(string cachePath)
        {
            if (Directory.Exists(cachePath))
            {
                return Directory.GetDirectories(cachePath);
            }
            return null;
        }

        /// <summary>
        /// The sole caller in this class passes false. With true, the UI folder and its services
        /// subfolder are removed and are not recreated here.
        /// </summary>
        private static bool WipeOutCurrentRealmQBOCacheFolders(bool includeFolders = true)
        {
            if (string.IsNullOrEmpty(AuthID) || string.IsNullOrEmpty(RealmID))
            {
                return false;
            }

            bool retVal = false;
            lock (webCacheManagerLockInstance)
            {
                SetupBrowserCachePathForCurrentUserRealm();
                if (!string.IsNullOrEmpty(browserUICachePath))
                {
                    DeleteDirectory(browserUICachePath, includeFolders);
                    retVal = true;
                }

                // With folders kept, setup runs again. The folders now hold no files, so its
                // staleness check finds nothing and it only confirms that they exist.
                if (!includeFolders)
                {
                    SetupBrowserCachePathForCurrentUserRealm();

                }
            }

            return retVal;
        }

      

        /// <summary>
        /// Checks run from cheapest to most specific: URL, enable flag, method, company switch,
        /// IDs, scheme, domain, POST handling, exclusions, then UI and data patterns. Any failed
        /// check returns false.
        /// </summary>
        public static bool ShouldCacheThisRequest(string requestUrl , string method) 
        {
            try
            {
                if (string.IsNullOrEmpty(requestUrl))
                {
                    return false;
                }

                if (!IsWebViewCacheEnabled)
                {
                    return false;
                }

                // OPTIONS requests and an empty method are never cached; the method comparison
                // uppercases first.
                if (string.IsNullOrEmpty(method) || method.ToUpper().Equals("OPTIONS"))
                {
                    return false;
                }

                if (AppIsSwitchingCompany)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(AuthID) || string.IsNullOrWhiteSpace(RealmID))
                {
                    return false;
                }

                string requestType = string.Empty;
                string domain = string.Empty;
                if (requestUrl.IndexOf("://", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    //protocol :http,https 
                    requestType = requestUrl.Substring(0, requestUrl.IndexOf("://", StringComparison.OrdinalIgnoreCase));
                    //domain of the site
                    domain = requestUrl.Substring(requestUrl.IndexOf("://", StringComparison.OrdinalIgnoreCase) + 3);
                    // A path is cut off at the first slash, but any port stays, as in host:8443.
                    if (domain.IndexOf('/') > 0)
                    {
                        domain = domain.Substring(0, domain.IndexOf('/'));
                    }
                }
                // Case-sensitive, so a scheme written HTTPS is rejected.
                if (!(requestType.Equals("http") || requestType.Equals("https")))
                {
                    return false;
                }

                // Substring containment: a configured example.com matches app.example.com and any
                // other host containing that text. FirstOrDefault yields null when nothing
                // matches.
                var cacheableDomains = qboCacheDomains.Values.Where(cachableDomain => domain.Contains(cachableDomain)).FirstOrDefault();
                if (cacheableDomains == null)
                {
                    return false;
                }

                if (method.ToUpper().Equals("POST"))
                {
                    bool matchSpecialPattern = false;

                    // Special string can be sent via config file and should be cleared on such POST request
                    // e.g. PostCacheClearKeyString is sent for Blob sync , Reduce roundtrip and clear cache on that request
                    foreach (var refreshPattern in qboRefreshExcludePatterns.Values)
                    {
                        Regex regex = new Regex(refreshPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (regex.IsMatch(requestUrl))
                        {
                            matchSpecialPattern = true;
                            break;
                        }
                    }

                    // Refresh patterns are tried both as case-insensitive regexes and as literal
                    // substrings, and either kind of match lets the POST go on to the remaining
                    // checks.
                    var isPostCacheRefreshUrl = qboRefreshExcludePatterns.Values.Any(requestUrl.Contains);
                    // An unmatched POST discards the cached data responses for this realm and
                    // returns false. This happens inside the check itself, so the request can wait
                    // on the retry pauses in ClearCacheRequest.
                    if (!isPostCacheRefreshUrl && !matchSpecialPattern)
                    {
                        // Clear Data Cache only, POST call, not matched any RefreshCache pattern.
                        ClearCacheRequest(ClearCacheOptions.CURRENTREALMDATACACHEONLY);

                        //sending a post notification to sync!
                        SendPostExecuteNotification();
                        return false;
                    }
                }

                // Even a POST that matched a refresh pattern is refused when configuration
                // excludes POST requests.
                if (method.ToUpper().Equals("POST") && ExcludePostRequestsFromCaching)
                {
                    return false;
                }

                #region Check for Exclude

                // Exclusions are checked before the UI and data patterns, so an excluded URL is
                // never cached even if it also matches one of them. An invalid regex throws and is
                // caught below, giving false.
                if (qboExcludeCachePatterns != null && qboExcludeCachePatterns.Count > 0)
                {
                    foreach (var excludePattern in qboExcludeCachePatterns.Values)
                    {
                        Regex regex = new Regex(excludePattern, RegexOptions.IgnoreCase);
                        if (regex.IsMatch(requestUrl))
                        {
                            //excluding this url for caching
                            return false;
                        }
                    }
                }

                #endregion
                #region Check UICache Patterns

                // NOTE: We dont decide cache pattern based on Method, Assets are static and will not change for sure
                if (IsCachableUIAsset(requestUrl))
                {
                    return true;
                }
                #endregion

                #region Check DataCache Patterns

                // NOTE: We dont decide cache pattern based on Method
                if (IsCachableDataRequest(requestUrl))
                {
                    return true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is logged and recorded as an analytics event, and the method then
                // falls through to false.
                ExceptionHandlerModel.HandleModelException(ex, "QBWebCacheManager");
                Features.Analytics.QBAnalyticsWebTracker.Instance.TrackEvent(Intuit.FenriVex.QBOWinClient.Features.Analytics.QBDAnalyticsEvent.CATEGORY_CACHING, Intuit.FenriVex.QBOWinClient.Features.Analytics.QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(ex.Message, ex.StackTrace));
            }

            return false;
        }

        /// <summary>
        /// Is valid Cached Entry
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool ShouldUseCachedResponse(string url)
        {
            bool retVal = false;
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }

                // The file name is the URL's hash with a fixed suffix, so a given URL always maps
                // to the same name in either folder.
                var urlHash = Intuit.FenriVex.BizLogic.Security.HashGenerator.GenerateKey(url);
                urlHash += "N06MA11";

                // UI assets carry no expiry; any existing file counts as valid.
                if (IsCachableUIAsset(url) && System.IO.File.Exists(browserUICachePath + urlHash))
                {
                    retVal = true;
                }
                // Fetching the data from Cache only when not expired
                else if (IsCachableDataRequest(url) && System.IO.File.Exists(browserServicesCachePath + urlHash))
                {
                    retVal = true;
                    
                    // Data files expire. With the default 120 s, a file written 90 s ago is
                    // reused, but one written 150 s ago gives false. Both times are local time.
                    DateTime LastWriteTime = System.IO.File.GetLastWriteTime(browserServicesCachePath + urlHash);
                    // calculate the Cache Expire Time
                    if ((DateTime.Now - LastWriteTime).TotalSeconds > cacheExpireTimeInterval)
                    {
                        retVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerModel.HandleModelException(ex, "QBWebCacheManager");
                Features.Analytics.QBAnalyticsWebTracker.Instance.TrackEvent(Intuit.FenriVex.QBOWinClient.Features.Analytics.QBDAnalyticsEvent.CATEGORY_CACHING, Intuit.FenriVex.QBOWinClient.Features.Analytics.QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(ex.Message, ex.StackTrace));
            }

            return retVal;
        }

        /// <summary>
        /// Fetch the Name of the File corresponding to the Url from the Cache
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetCachedFileFullName(string url)
        {
            // Any URL that is not a UI asset maps to the services folder, whether or not it
            // matches a data pattern.
            return (IsCachableUIAsset(url) ? browserUICachePath : browserServicesCachePath) + HashGenerator.GenerateKey(url);
        }

        /// <summary>
        /// return cache file folder existing for current signed in user & realm
        /// </summary>
        /// <returns></returns>
        public static string GetCacheFilePath()
        {
            // Unlike browserUICachePath, this path has no QBOCache segment and no trailing
            // separator. A null AuthID or RealmID makes Path.Combine throw.
            return System.IO.Path.Combine(
                UtilityMethods.GetQBWinClientUserAppDataPath(),
                AuthID,
                RealmID);
        }

        /// <summary>
        /// Initialize 
        /// </summary>
        /// <param name="msgProvider"></param>
        public static void Initialize(IMessageProvider msgProvider)
        {
            // Set outside the lock, so a repeated call replaces the provider even though the
            // configuration is not reloaded.
            messageProvider = msgProvider;
            lock (webCacheManagerConfigDictLockInstance)
            {
                cacheHelper = new QBWebCacheHelper(msgProvider);

                // An empty domain dictionary serves as the sign that configuration has not been
                // loaded yet; a later call only logs an error.
                if (qboCacheDomains.Count == 0)
                {
                    QBOConfigurationManager configMgr = new QBOConfigurationManager();
                    Dictionary<string, object> cacheConfig = configMgr.ConfigurationForClassName("QBOWebCachingManager");
                    // Get the Config Data.
                    if (cacheConfig != null)
                        GetCacheConfigData(cacheConfig, configMgr);
                }
                else
                {
                    logService.Error("QBWebCacheManager::Initialize(): Error -Unexpected Initialize call");
                }
            }

        }

        /// <summary>
        /// Get the CacheConfig in PortalConfig File.
        /// </summary>
        /// <param name="cacheConfig"></param>
        private static void GetCacheConfigData(Dictionary<string, object> cacheConfig, QBOConfigurationManager configMgr)
        {
            // For converting cacheConfig to JSON format
            Dictionary<string, JsonValue> valDict = new Dictionary<string, JsonValue>();
            int count;
            // Turns every configuration value into its string form so it can go into a JsonObject.
            for (count = 0; count < cacheConfig.Count; count++)
            {
                var value = cacheConfig.ElementAt(count).Value.ToString();
                valDict.Add(cacheConfig.ElementAt(count).Key, value);
            }
            // For adding whole dictionary in Json format "value" is considered as second parameter
            var valJson = new JsonObject(valDict.ToList());

            try
            {
                JsonObject cacheConfigObj = new JsonObject(valDict);

                // First throws if the key is missing. The catch below then skips every later
                // setting, so a missing enable key leaves the intervals, patterns and POST flag at
                // their defaults.
                string IsWebViewCachedEnabled = cacheConfigObj.Where(entry => entry.Key == "QBO_ENABLE_WEBVIEW_CACHE").First().Value.ToString();
                // A string JsonValue prints with quotes, so the quotes are stripped before
                // comparing with YES.
                IsWebViewCachedEnabled = IsWebViewCachedEnabled.ToString().Replace("\"", string.Empty);
                if (IsWebViewCachedEnabled.Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    IsWebViewCacheEnabled = true;
                }

                string qboCacheExpireInterval = cacheConfigObj.Where(entry => entry.Key == "QBO_CACHE_EXPIRE_TIMEINTERVAL").First().Value.ToString();
                qboCacheExpireInterval = qboCacheExpireInterval.ToString().Replace("\"", string.Empty);
                // TryParse writes 0 on failure, so the default is set again afterwards; for
                // example, a value of abc becomes 120.
                if (!uint.TryParse(qboCacheExpireInterval, out cacheExpireTimeInterval))
                {
                    cacheExpireTimeInterval = 2 * 60;//2 * 60 = 120 (2 minutes i.e 120secs)
                }

                string qboCacheDeleteInterval = cacheConfigObj.Where(entry => entry.Key == "QBO_CACHE_DELETE_TIMEINTERVAL").First().Value.ToString();
                // Same handling as the expiry interval: an unparseable value falls back to
                // 1296000.
                if (!ulong.TryParse(qboCacheDeleteInterval.ToString().Replace("\"", string.Empty), out cacheDeleteTimeInterval))
                {
                    cacheDeleteTimeInterval = (long)15 * 24 * 60 * 60;// (15 * 24 * 60 * 60) = 1296000  (15 days == 15*24*60*60 == 1296000 seconds)
                }

                // Pattern values come from configMgr.GetDictionary by key. If a dictionary already
                // holds a key, Add throws, and the settings that follow are skipped.
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_UI_CACHE_PATTERNS", qboUICachePatterns, configMgr);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_DATA_CACHE_PATTERNS", qboDataCachePatterns, configMgr);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_DATA_CACHE_VERSIONED_PATTERNS", qboDataCacheVersionedPatterns, configMgr);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_CACHE_DOMAINS", qboCacheDomains, configMgr);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_REFRESH_EXCLUDE_PATTERNS", qboRefreshExcludePatterns, configMgr);

                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_EXCLUDE_CACHE_PATTERNS", qboExcludeCachePatterns, configMgr);


                // Read last, so any earlier failure leaves POST requests eligible for caching.
                string ExcludePostRequests = cacheConfigObj.Where(entry => entry.Key == "QBO_EXCLUDE_POST_REQUESTS").First().Value.ToString();
                ExcludePostRequests = ExcludePostRequests.ToString().Replace("\"", string.Empty);
                if (ExcludePostRequests.Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    ExcludePostRequestsFromCaching = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerModel.HandleModelException(ex, "QBOWebCacheManager");
            }
        }

        private static void SetDictionaryWithConfigFileData(JsonObject cacheConfigObj, string keyString, Dictionary<string, string> inputDictionary, QBOConfigurationManager configMgr)
        {

            // Copies every entry into the target dictionary; a duplicate key throws
            // ArgumentException, which the caller catches.
            Dictionary<string, string> configPatterns = configMgr.GetDictionary(keyString);
            for (int count = 0; count < configPatterns.Count; count++)
            {
                inputDictionary.Add(configPatterns.ElementAt(count).Key, configPatterns.ElementAt(count).Value);
            }
        }


        /// <summary>
        /// sets Auth Id and Realm Id and Initializes File cache based on the Authid and RealmId
        /// </summary>
        /// <param name="authId"></param>
        /// <param name="realmId"></param>
        internal static void SetAuthParams(string authId, string realmId)
        {
            AuthID = authId;
            RealmID = realmId;
            //session is changed to new credential, clear the data cache
            if (QBOConfigurationManager.IsWebViewCacheEnabled)
            {
                // Clearing also runs path setup, which creates the folders. If either ID is empty,
                // setup does nothing and the path stays unset or points at the previous realm.
                ClearCacheRequest(ClearCacheOptions.CURRENTREALMDATACACHEONLY);

                //if directory doesnt exist, disable caching
                if (!Directory.Exists(QBWebCacheManager.browserServicesCachePath))
                {
                    QBWebCacheManager.IsWebViewCacheEnabled = false;
                    return;
                }
                //if directory exists, enable caching
                else
                {
                    QBWebCacheManager.IsWebViewCacheEnabled = true;
                }
            }

        }

       
        #region PrivateStaticMethods

        /// <summary>
        /// Deletes files before recursing into subfolders. With includeFolders false, every folder
        /// in the tree remains but is left without files.
        /// </summary>
        private static void DeleteDirectory(string targetDir, bool includeFolders)
        {
            if (Directory.Exists(targetDir))
            {
                string[] files = Directory.GetFiles(targetDir);
                string[] dirs = Directory.GetDirectories(targetDir);

                foreach (string file in files)
                {
                    // Resets attributes to Normal first, because File.Delete fails on read-only
                    // files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir, includeFolders);
                }

                // Above program not deleted folder if that are open, so we are calling DeleteDircoty recursively
                if (Directory.GetFiles(targetDir).Count() > 0)
                {
                    DeleteDirectory(targetDir, includeFolders);
                }

                // When wipe out all cache
                if (includeFolders && Directory.Exists(targetDir))
                {
                    Directory.Delete(targetDir, true);
                }
            }
        }

        /// <summary>
        /// Uri should match the f the cached patterns are matched
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private static bool IsCachableUIAsset(string requestUrl)
        {
            if (string.IsNullOrEmpty(requestUrl))
            {
                return false;
            }
            string uri = requestUrl;

            string urlExtension = string.Empty;
            if (uri.LastIndexOf('.') > 0)
            {
                urlExtension = uri.Substring(uri.LastIndexOf('.'));
            }

            // Compares extension values case-insensitively, so .JS matches a configured .js.
            if (qboUICachePatterns.Values.Contains(urlExtension, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            // Home page entries are the UI patterns whose key contains HOMEPAGE. Their values are
            // matched below as case-sensitive substrings of the URL.
            var uiHomepageDictionary = qboUICachePatterns.Where(s => s.Key.ToUpperInvariant().Contains("HOMEPAGE")).ToDictionary((dict => dict.Key), (dict => dict.Value));

            //home page fetch
            var homepagePattern = uiHomepageDictionary.Values.Any(requestUrl.Contains);

            if (homepagePattern)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uri should match  if the cached patterns are matched
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private static bool IsCachableDataRequest(string requestUrl)
        {
            if (string.IsNullOrEmpty(requestUrl))
            {
                return false;
            }

            // Versioned patterns are case-insensitive regexes and are tried first; plain data
            // patterns are then checked as case-sensitive substrings.
            foreach (var versionedPattern in qboDataCacheVersionedPatterns.Values)
            {
                Regex regex = new Regex(versionedPattern, RegexOptions.IgnoreCase);
                if (regex.IsMatch(requestUrl))
                {
                    return true;
                }
            }

            if (qboDataCachePatterns != null && qboDataCachePatterns.Values != null && qboDataCachePatterns.Values.Any(requestUrl.Contains))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verify for the validity of the cached folder
        /// </summary>
        private static void SetupBrowserCachePathForCurrentUserRealm()
        {
            // Without both IDs, the paths and folders are left untouched.
            if (string.IsNullOrEmpty(AuthID) || string.IsNullOrEmpty(RealmID))
            {
                return;
            }

            // Rebuilt only when the current path lacks either ID as a substring. For AuthID a1 and
            // RealmID r9 it becomes the app-data path followed by a1\r9\QBOCache\, with no
            // separator inserted after the app-data path.
            if (string.IsNullOrEmpty(browserUICachePath) || !browserUICachePath.Contains(AuthID) || !browserUICachePath.Contains(RealmID))
            {
                browserUICachePath = UtilityMethods.GetQBWinClientUserAppDataPath() + AuthID + Path.DirectorySeparatorChar + RealmID + Path.DirectorySeparatorChar + "QBOCache" + Path.DirectorySeparatorChar;
                browserServicesCachePath = browserUICachePath + "QBOServices" + Path.DirectorySeparatorChar;
            }

            // Creating the services folder also creates its UI parent, so this branch skips the
            // staleness check on a fresh cache.
            if (!Directory.Exists(browserServicesCachePath))
            {
                Directory.CreateDirectory(browserServicesCachePath);
            }
            else
            {
                // Staleness is judged by the newest file directly in the UI folder; files in the
                // services folder are not counted.
                DirectoryInfo info = new DirectoryInfo(browserUICachePath);

                if (info.GetFiles().Count() > 0)
                {
                    FileInfo file = info.GetFiles().OrderByDescending(f => f.LastWriteTime).First();

                    // With the default 1296000 s, a newest file 16 days old (1382400 s) triggers
                    // emptying of both folders, while one 14 days old keeps them.
                    if ((DateTime.Now - file.LastWriteTime).TotalSeconds > cacheDeleteTimeInterval)
                    {
                        try
                        {
                            DeleteDirectory(browserUICachePath, false);
                            DeleteDirectory(browserServicesCachePath, false);
                        }
                        catch (Exception ex)
                        {
                            // A failed deletion is logged here, so setup still goes on to make
                            // sure both folders exist.
                            ExceptionHandlerModel.HandleModelException(ex, "QBWebCacheManager");
                        }
                    }
                }
            }

            if (!Directory.Exists(browserUICachePath))
            {
                Directory.CreateDirectory(browserUICachePath);
            }

            if (!Directory.Exists(browserServicesCachePath))
            {
                Directory.CreateDirectory(browserServicesCachePath);
            }
        }
        /// <summary>
        /// This notification will be received by the sync module to sync
        /// </summary>
        private static void SendPostExecuteNotification()
        {
            // Does nothing until Initialize has supplied a message provider.
            if (messageProvider != null)
            {
                BrowserProcessMessage postMsg = new BrowserProcessMessage();
                postMsg.Message = "PostRequestExecuted";
                postMsg.MessageName = "PostRequestExecuted";
                messageProvider.Notify(postMsg);
            }
        }
        #endregion
    }
}

/*
 * Routes navigation requests from a first-use sign-up window and caches web resources to disk in
 * encrypted form. Initialize must run before the other members: it stores the message provider and
 * environment name, then fills the sign-up URLs and five URL pattern tables from configuration.
 * HandleUrlRequest and the public predicates then test a URL by substring match against those
 * tables to open it externally, report sign-in or setup completion, or ask the message provider to
 * show the sign-up page in a child window. QBWebCacheHelper listens for cache request messages
 * and, for each file not yet cached, writes the data, encrypts it into a copy whose name ends in
 * "1", and deletes the unencrypted file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Json;

using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using System.IO.IsolatedStorage;

using Intuit.FenriVex.QBOWinClient.Common;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    /// <summary>
    /// Holds all state in static fields, so every caller shares one environment, one provider and
    /// one set of pattern tables for the process.
    /// </summary>
    public static class QBOFTUWindowController
    {
        /// <summary>
        /// Compared against "Prod", "QA" and "E2E" when a URL is chosen; any other value, including
        /// the empty default, falls to each switch's default case.
        /// </summary>
        static string qboEnvironment = string.Empty;
        /// <summary>
        /// Used only to raise the show-child-window message; it stays null until Initialize runs.
        /// </summary>
        static IMessageProvider messageProvider = null;

        static ILogService logService = new FileLogService(typeof(QBOFTUWindowController));

        /// <summary>
        /// These defaults apply only if configuration is absent or if reading it fails before the
        /// matching assignment in GetFTUConfigData.
        /// </summary>
        private static String QBOSignUpQAUrl = @"http://signup.example/showroom_cms/content/app-signup?preview=true&sc=QBO-WEB-MAC&setEnv=qa";
        private static String QBOSignUpE2EUrl = @"http://signup.example/showroom_cms/content/app-signup?preview=true&sc=QBO-WEB-MAC&setEnv=e2e";
        private static String QBOSignUpProdUrl = @"http://signup.example/app-signup/?sc=QBO-WEB-MAC#online";

        private static string QBOBrowserSignUpQAUrl = @"http://qa.signup.example/signup/?sc=QBO-WEB-MAC#online";
        private static string QBOBrowserSignUpE2EUrl = @"http://qa.signup.example/signup/?sc=QBO-WEB-MAC#online";
        private static string QBOBrowserSignUpProdUrl = @"http://signup.example/signup/?sc=QBO-WEB-MAC#online";

        private static String QBOGlobalSignUpQAUrl = @"http://global.signup.example/choose-country.jsp?sc=QBO-WEB-WIN#online";
        private static String QBOGlobalSignUpE2EUrl = @"http://global.signup.example/choose-country.jsp?sc=QBO-WEB-WIN#online";
        private static String QBOGlobalSignUpProdUrl = @"http://global.signup.example/choose-country.jsp?sc=QBO-WEB-WIN#online";   
        
        /// <summary>
        /// Set false by Initialize, true whenever GetSignUpUrl is called, and false again when
        /// HandleUrlRequest sees a setup-complete URL.
        /// </summary>
        public static bool IsSignUpActive { get; set; }

     /// <summary>
        /// URL patterns that identify URLs to be launched external.
        /// </summary>
        private static Dictionary<string, string> QBOSignupLaunchExternalUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// URL patterns that identify signIn flow(after the signup flow completes.)
        /// </summary>
        private static Dictionary<string, string> QBOSignupSignInUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// URL patterns that identify a SignUp URI.
        /// </summary>
        private static Dictionary<string, string> QBOSignUpUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// The URL patterns where no page ready message is expected.
        /// </summary>
        private static Dictionary<string, string> QBONoPageReadyUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Oauth URL patterns...
        /// </summary>
        private static Dictionary<string, string> QBOOauthUrlPatterns = new Dictionary<string, string>();

        public static void Initialize(IMessageProvider msgProvider, string qboEnv)
        {
            messageProvider = msgProvider;
            qboEnvironment = qboEnv;
            QBOConfigurationManager configurationManager = new QBOConfigurationManager();
            // A null result skips GetFTUConfigData, so the hard-coded URLs stay in use and every
            // pattern table stays empty; then no URL matches any pattern.
            Dictionary<String, Object> ftuConfigData = configurationManager.ConfigurationForClassName("QBOFTUWindowController");
            if (ftuConfigData != null)
                GetFTUConfigData(ftuConfigData, configurationManager);
            // Runs after configuration loading, so the flag is reset even when configuration is
            // missing or fails to parse.
            IsSignUpActive = false;
        }
        /// <summary>
        /// Copies each configuration entry's value as text into a JsonObject, then reads the nine
        /// URL settings from it and fills the five pattern tables.
        /// </summary>
        private static void GetFTUConfigData(Dictionary<String, Object> ftuConfigData, QBOConfigurationManager configMgr)
        {
            Dictionary<string, JsonValue> results = new Dictionary<string, JsonValue>();
            for (int i = 0; i < ftuConfigData.Count; i++)
            {

                // Each value is turned into its string form, so nested objects become text before
                // being stored as a JSON string value.
                var valueString = ftuConfigData.ElementAt(i).Value.ToString();
                results.Add(ftuConfigData.ElementAt(i).Key, valueString);
            }
            var cacheConfigObj = new JsonObject(results.ToList());
            try
            {
                JsonObject jsonObj = new JsonObject(results); ;
                // First throws if the key is absent; the catch below then logs it, and this field
                // and every later assignment keep their previous values.
                QBOSignUpQAUrl = jsonObj.Where(entry => entry.Key == "QBO_SIGNUP_URL_QA").First().Value.ToString();
                QBOSignUpE2EUrl = jsonObj.Where(entry => entry.Key == "QBO_SIGNUP_URL_E2E").First().Value.ToString();
                QBOSignUpProdUrl = jsonObj.Where(entry => entry.Key == "QBO_SIGNUP_URL_PROD").First().Value.ToString();
                QBOBrowserSignUpQAUrl = jsonObj.Where(entry => entry.Key == "QBO_BROWSER_SIGNUP_URL_QA").First().Value.ToString();
                QBOBrowserSignUpE2EUrl = jsonObj.Where(entry => entry.Key == "QBO_BROWSER_SIGNUP_URL_E2E").First().Value.ToString();
                QBOBrowserSignUpProdUrl = jsonObj.Where(entry => entry.Key == "QBO_BROWSER_SIGNUP_URL_PROD").First().Value.ToString();
                QBOGlobalSignUpQAUrl = jsonObj.Where(entry => entry.Key == "QBO_GLOBAL_SIGNUP_URL_QA").First().Value.ToString();
                QBOGlobalSignUpE2EUrl = jsonObj.Where(entry => entry.Key == "QBO_GLOBAL_SIGNUP_URL_E2E").First().Value.ToString();
                QBOGlobalSignUpProdUrl = jsonObj.Where(entry => entry.Key == "QBO_GLOBAL_SIGNUP_URL_PROD").First().Value.ToString();
                // The tables are filled in this fixed order, so an exception while filling one
                // leaves the tables after it unchanged.
                SetDictionaryWithConfigFileData(jsonObj, "QB_SIGNUP_LAUNCH_EXTERNAL_URL_PATTERNS", QBOSignupLaunchExternalUrlPatterns, configMgr);
                SetDictionaryWithConfigFileData(jsonObj, "QB_SIGNUP_SIGN_IN_URL_PATTERNS", QBOSignupSignInUrlPatterns, configMgr);
                SetDictionaryWithConfigFileData(jsonObj, "QB_SIGNUP_URL_PATTERNS", QBOSignUpUrlPatterns, configMgr);
                SetDictionaryWithConfigFileData(jsonObj, "QB_NO_PAGE_READY_MESSAGE_URL_PATTERNS", QBONoPageReadyUrlPatterns, configMgr);
                SetDictionaryWithConfigFileData(jsonObj, "QB_OAUTH_URL_PATTERNS", QBOOauthUrlPatterns, configMgr);

            }
            catch (Exception ex)
            {
                // Exceptions are handed to the model exception handler rather than rethrown, so
                // Initialize still completes.
                ExceptionHandlerModel.HandleModelException(ex, "QBOFTUWindowController");
            }
        }
        /// <summary>
        /// Reads the entries for keyString from the configuration manager and adds them to
        /// inputDictionary; the JsonObject argument is not read.
        /// </summary>
        private static void SetDictionaryWithConfigFileData(JsonObject cacheConfigObj, string keyString, Dictionary<string, string> inputDictionary
        , QBOConfigurationManager configMgr)
        {
            Dictionary<String, String> configPatterns = configMgr.GetDictionary(keyString);
            // A null or empty result adds nothing, which makes every predicate that uses this
            // table return its no-match value.
            if ((configPatterns != null)&& (configPatterns.Count >0))
            {
                for (int i = 0; i < configPatterns.Count; i++)
                {
                    // Add throws on a key already present, for example when Initialize runs twice
                    // on the same tables; the throw reaches the catch in GetFTUConfigData.
                    inputDictionary.Add(configPatterns.ElementAt(i).Key, configPatterns.ElementAt(i).Value);
                }
            }
        }

        /// <summary>
        /// Gets the global sign up url.
        /// </summary>
        private static string GetGlobalSignUpUrl()
        {
            string url = string.Empty;
            // Unrecognized environments use the production global URL, whereas GetSignUpUrl falls
            // back to the QA URL.
            switch (qboEnvironment)
            {
                case "Prod":
                    url = QBOGlobalSignUpProdUrl;
                    break;
                case "QA":
                    url = QBOGlobalSignUpQAUrl;
                    break;
                case "E2E":
                    url = QBOGlobalSignUpE2EUrl;
                    break;
                default:
                    url = QBOGlobalSignUpProdUrl;
                    break;
            }
            url = url.Replace(@"\/", @"\");
            url = url.Replace("\"", string.Empty);
            url = url.Replace(@"\", "/");
            return url;
        } 
             
        /// <summary>
        /// Gets the Sign up URL.
        /// </summary>
        public static string GetSignUpUrl()
        {
            // Getting the URL marks sign-up as active, and that flag stays set until a setup URL
            // is handled or Initialize runs.
            IsSignUpActive = true;
            string url = string.Empty;
            switch (qboEnvironment)
            {
                case "Prod":
                    url = QBOSignUpProdUrl;
                    break;
                case "QA":
                    url = QBOSignUpQAUrl;
                    break;
                case "E2E":
                    url = QBOSignUpE2EUrl;
                    break;
                // Unknown environments get the QA sign-up URL here, unlike the production fallback
                // in GetGlobalSignUpUrl.
                default:
                    url = QBOSignUpQAUrl;
                    break;
            }


            // Same three-step cleanup as in GetGlobalSignUpUrl: unescape slashes, drop quotes,
            // then turn backslashes into forward slashes.
            url = url.Replace(@"\/", @"\");

            url = url.Replace("\"", string.Empty);
            url = url.Replace(@"\", "/");
            return url;
        }

        /// <summary>
        /// THis function will either launch url in external browser, handle sign in or raise appropriate event to close qboFTUWindow.
        /// 
        /// If returns true means the caller need to take additional action  apart from this call.
        /// </summary>
        /// <param name="url">url to be navigated</param>
        /// <param name="isSignInUrl">isSignInUrl specifies whether its signin request</param>
        /// <param name="isSetUpUrl">SetUp url specifies whether its request came after clicking setup finished.</param>
        public static bool HandleUrlRequest(string url,out bool isSignInUrl,out bool isSetUpUrl)
        {
            // Both out flags are cleared first, so at most one of them is true on return, and only
            // when the matching branch was taken.
            bool navigateHandled = false;
            isSignInUrl = false;
            isSetUpUrl = false;
            // A sign-up URL is swapped for the global sign-up URL before any other check, so all
            // later tests, including the external-launch test, look at the swapped URL.
            if (IsSignUpURL(url))
            {
                url = GetGlobalSignUpUrl();
            }

            // The branches are tested in priority order: external launch, then sign-in, then
            // setup, then sign-up, and only the first match acts.
            if (ShouldLaunchExternal(url))
            {
                // A failed or skipped external launch is only logged; the request still counts as
                // handled.
                if (!string.IsNullOrEmpty(url))
                {
                    if (!UtilityMethods.OpenUrlInExternalBrowser(url))
                    {
                        logService.Error("QBOFTUWindowController::HandleUrlRequest(), Unable to open in external browser.");
                    }
                }
                else
                {
                    logService.Error("QBOFTUWindowController::HandleUrlRequest(),LaunchExternal call received a null url.");
                }
                navigateHandled = true;
            }
            else if (IsSignInURL(url))
            {
                // Sign-in is only reported through the out flag; the caller must act on it.
                isSignInUrl = true;
                navigateHandled = true;
            }
            else if (IsSetupURL(url))
            {
                // A setup-complete URL ends the sign-up session, so IsSignUpActive is cleared
                // here.
                IsSignUpActive = false;
                isSetUpUrl = true;
                navigateHandled = true;
            }
            else if (IsSignUpURL(url))
            {
                // If url is for sign up and not set up then open the url in browser control
                ShowChildWindowMessage showChildWindowMessage = new ShowChildWindowMessage();
                // The child window receives a fresh sign-up URL for the current environment, not
                // the requested URL, and building it sets IsSignUpActive.
                showChildWindowMessage.Message = GetSignUpUrl();
                showChildWindowMessage.WindowTitle = "Sign Up For FenriVex Online";
                // Show child window
                messageProvider.Notify(showChildWindowMessage);
                navigateHandled = true;
            }

            // False means no branch matched and the caller should carry on with normal navigation.
            return navigateHandled;
        }


        /// <summary>
        /// Method to check if URL is of sign up url based on the configured sign up url patterns.
        /// </summary>
        static bool IsSignUpURL(string url)
        {
            bool bIsSignUpUrl = false;
            // The match is case-sensitive on the URL as given, unlike the lowercasing predicates
            // below.
            if (QBOSignUpUrlPatterns.Values.Any(url.Contains))
            {
                bIsSignUpUrl = true;
            }
            return bIsSignUpUrl;
        }


        static bool IsSignInURL(string url)
        {
            bool isSignIn = false;
            // Case-sensitive substring match against the configured sign-in patterns; with an
            // empty table this always returns false.
            if (QBOSignupSignInUrlPatterns.Values.Any(url.Contains))
            {
                isSignIn = true;
            }
            return isSignIn;
        }
        public static bool ShouldLaunchExternal(string url)
        {
            bool shouldExternalLaunch = false;
            // The URL is lowercased before matching, so only lowercase patterns can ever match
            // here; with an empty table nothing launches externally.
            if (QBOSignupLaunchExternalUrlPatterns.Values.Any(url.ToLowerInvariant().Contains))
            {
                shouldExternalLaunch = true;
            }
            return shouldExternalLaunch;
        }

        /// <summary>
        /// False if the url does not come with any page ready message.
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>true if expecting a page ready message.</returns>
        public static bool CanExpectPageReady(string url)
        {
            bool retVal = true;
            // The URL is lowercased, so only lowercase patterns count. With no configured patterns
            // every URL is treated as sending a page-ready message.
            if (QBONoPageReadyUrlPatterns.Values.Any(url.ToLowerInvariant().Contains))
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Verfies if url is of oauth type....
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>true if url is of oauth type</returns>
        public static bool IsOauthUrl(string url)
        {
            bool retVal = false;
            // The URL is lowercased before matching, so only lowercase patterns count; with an
            // empty table this always returns false.
            if (QBOOauthUrlPatterns.Values.Any(url.ToLowerInvariant().Contains))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// This function check whether request is comming after setup is finished.
        /// </summary>
        static bool IsSetupURL(string url)
        {
            // redirect_to_qbo URI is used to signal the completion of setup
            bool isSetUpUrl = false;
            // A fixed marker rather than a configured pattern, matched case-sensitively anywhere
            // in the URL.
            if (url.Contains("redirect_to_qbo"))
            {
                isSetUpUrl = true;
            }
            return isSetUpUrl;
        }
    }

    /// <summary>
    /// Nothing is cached unless a non-null provider is passed to the constructor.
    /// </summary>
    internal class QBWebCacheHelper
    {
        IMessageProvider messageProvider;
        ILogService logService = new FileLogService(typeof(QBWebCacheHelper));
        internal QBWebCacheHelper(IMessageProvider msgProvider)
        {
            messageProvider = msgProvider;
            // With a null provider no handler is registered, and CacheFileAsync runs only if
            // called directly.
            if (messageProvider != null)
            {
                messageProvider.Register<QBWebCacheRequestMessage>(WebCacheHandler);
            }
        }
        /// <summary>
        /// Async void, so the caller of the message handler neither waits for the write nor sees
        /// its exceptions.
        /// </summary>
        public async void WebCacheHandler(QBWebCacheRequestMessage msg)
        {
            await CacheFileAsync(msg);
        }
        /// <summary>
        /// Copies the whole memory stream from its start into a new file. CreateNew throws if the
        /// file already exists, and that exception reaches the cleanup catch in CacheFileAsync.
        /// </summary>
        private static void WriteCacheFIle( string cachedFileFullName , MemoryStream dataStream)
        {
          Stream s = new FileStream(cachedFileFullName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
          try
          {
              // One extra byte beyond the stream length lets a single read take all the data; the
              // next read returns 0 and ends the loop.
              byte[] dataBuffer = new byte[dataStream.Length + 1];
              int totalBytesRead = 0;
              // Rewinds so the data is copied in full even if the stream was left positioned at
              // its end.
              dataStream.Seek(0, SeekOrigin.Begin);
              while ((totalBytesRead = dataStream.Read(dataBuffer, 0, dataBuffer.Length)) > 0)
              {
                  s.Write(dataBuffer, 0, totalBytesRead);
              }
          }
          finally
          {
              s.Dispose();
          }
        }

        /// <summary>
        /// Returns the write task, or a task with no work when the plain or encrypted file already
        /// exists.
        /// </summary>
        public Task CacheFileAsync(QBWebCacheRequestMessage msg)
        {
            StringLock stringLock = new StringLock();
            string onlyFileName = msg.CacheFileName;
            // The lock is keyed on the bare file name, for example "abc.js" for the path
            // C:\cache\abc.js.
            if (onlyFileName.Contains(@"\"))
            {
                onlyFileName = onlyFileName.Substring(onlyFileName.LastIndexOf(@"\") + 1);
            }
            // The lock covers only the existence check and the scheduling of the task; the file
            // work runs after this block has been left.
            using (stringLock.AcquireLock(onlyFileName))
            {
                // A file counts as cached if either its plain form or its encrypted form, the same
                // name with "1" appended, exists.
                if (!File.Exists(msg.CacheFileName) && !File.Exists(msg.CacheFileName + "1"))
                {
                        return Task.Run(() =>
                        {
                            string cachedFileFullName = msg.CacheFileName;
                            string encryptedFileName = cachedFileFullName + "1";
                            // This cast runs before the try, so stream data that is not a
                            // MemoryStream faults the task instead of being logged.
                            MemoryStream dataStream = (MemoryStream)msg.CacheFileData;
                            try
                            {
                                // Checked again inside the task because another request for the
                                // same file may have written it after the outer check.
                                if (!File.Exists(cachedFileFullName) && !File.Exists(encryptedFileName))
                                {
                                    WriteCacheFIle(cachedFileFullName, dataStream);
                                    // Encrypts the plain file into the name ending in "1"; the
                                    // plain copy is removed right after, so only the encrypted
                                    // form stays on disk.
                                    if (!File.Exists(encryptedFileName))
                                    {
                                        Intuit.FenriVex.BizLogic.Security.EncryptionHelpers.EncryptUsingRfc2898DeriveBytes(cachedFileFullName, encryptedFileName);
                                    }
                                    if (File.Exists(cachedFileFullName))
                                    {
                                        File.Delete(cachedFileFullName);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are logged at info level and not rethrown, so the task
                                // completes normally and the caller gets no error.
                                logService.Info("QBWebCacheHelper::CacheFileAsync(), Suppressing exception in cache file write:" + ex.Message);
                                // cleanup if something is wrong with the cache file...
                                try
                                {
                                    // Both forms are removed, so a partly written or partly
                                    // encrypted file is not later treated as cached by the
                                    // existence check.
                                    if (File.Exists(cachedFileFullName))
                                    {
                                        File.Delete(cachedFileFullName);
                                    }
                                    if (File.Exists(encryptedFileName))
                                    {
                                        File.Delete(encryptedFileName);
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    logService.Info("QBWebCacheHelper::CacheFileAsync(), Suppressing exception in cache file deletion:" + ex2.Message);
                                }
                            }
                        });
                }
                else
                {
                    // Returns a task with no work so that callers such as WebCacheHandler can
                    // await either outcome in the same way.
                    return Task.Run(() => { });
                }
            }// stringLock.AcquireLock 
        }
    }
}

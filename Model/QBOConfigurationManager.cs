namespace Intuit.FenriVex.QBOWinClient.Model
{
    #region NameSpace
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Json;
    using System.Linq;
    using System.Web.Script.Serialization;
    using Intuit.FenriVex.BizLogic.Security;
    using Intuit.FenriVex.QBOWinClient.Common.Constants;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;
    using Intuit.FenriVex.QBOWinClient.Common.Utility;
    using Intuit.FenriVex.QBOWinClient.Features.Analytics;
    using Intuit.FenriVex.QBOWinClient.Features.QBNotification;

    #endregion

    /// <summary>
    /// Class Reads Configuration file and populate the necessary parameters needed by the Application.
    /// </summary>
    public sealed class QBOConfigurationManager
    {
        #region Static Variables

        /// <summary>
        /// Determines the cacheExpireTimeInterval
        /// </summary>
        private static uint cacheExpireTimeInterval = 120;

        /// <summary>
        /// Determines the cacheDeleteTimeInterval
        /// </summary>
        private static ulong cacheDeleteTimeInterval = 1296000;

        /// <summary>
        /// Determines the qboUICachePatterns
        /// </summary>
        private static Dictionary<string, string> qboUICachePatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboDataCachePatterns
        /// </summary>
        private static Dictionary<string, string> qboDataCachePatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboDataCacheVersionedPatterns
        /// </summary>
        private static Dictionary<string, string> qboDataCacheVersionedPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboCacheDomains
        /// </summary>
        private static Dictionary<string, string> qboCacheDomains = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboRefreshExcludePatterns
        /// </summary>
        private static Dictionary<string, string> qboRefreshExcludePatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboExcludeCachePatterns
        /// </summary>
        private static Dictionary<string, string> qboExcludeCachePatterns = new Dictionary<string, string>();

        #region New signup parameter

        /// <summary>
        /// Determines the QBO Signup QA Dynamic Url
        /// </summary>
        private static string QBOSignUpQAUrl = "http://signup.example/showroom_cms/content/app-signup?preview=true&sc=QBO-WEB-WIN&setEnv=qa";

        /// <summary>
        /// Determines the QBO Signup E2E Dynamic Url
        /// </summary>
        private static string QBOSignUpE2EUrl = "http://signup.example/showroom_cms/content/app-signup?preview=true&sc=QBO-WEB-WIN&setEnv=e2e";

        /// <summary>
        /// Determines the QBO Signup Prod Dynamic Url
        /// </summary>
        private static string QBOSignUpProdUrl = "http://signup.example/app-signup/?sc=QBO-WEB-WIN#online";

        /// <summary>
        /// Determines the QBO Browser Signup QA Dynamic Url
        /// </summary>
        private static string QBOBrowserSignUpQAUrl = "http://qa.signup.example/signup/?sc=QBO-WEB-WIN#online";

        /// <summary>
        /// Determines the QBO Browser Signup E2E Dynamic Url
        /// </summary>
        private static string QBOBrowserSignUpE2EUrl = "http://qa.signup.example/signup/?sc=QBO-WEB-WIN#online";

        /// <summary>
        /// Determines the QBO Browser Signup Production Dynamic Url
        /// </summary>
        private static string QBOBrowserSignUpProdUrl = "http://signup.example/signup/?sc=QBO-WEB-WIN#online";

        /// <summary>
        /// Determines the QB_SIGNUP_LAUNCH_EXTERNAL_URL_PATTERNS
        /// </summary>
        private static Dictionary<string, string> QBOSignupLaunchExternalUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the QB_SIGNUP_SIGN_IN_URL_PATTERNS
        /// </summary>
        private static Dictionary<string, string> QBOSignupSignInUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the QB_SIGNUP_URL_PATTERNS
        /// </summary>
        private static Dictionary<string, string> QBOSignUpUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the QB_NO_PAGE_READY_MESSAGE_URL_PATTERNS
        /// </summary>
        private static Dictionary<string, string> QBONoPageReadyUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the QB_OAUTH_URL_PATTERNS
        /// </summary>
        private static Dictionary<string, string> QBOOauthUrlPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the App obsolete Switches
        /// </summary>
        private static Dictionary<string, string> MayaKillerSwitchPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Determines the qboPatterns
        /// </summary>
        private static Dictionary<string, string> qboPatterns = new Dictionary<string, string>();

        /// <summary>
        /// Log Service Read from the config file
        /// </summary>
        private static ILogService logService = new FileLogService(typeof(QBOConfigurationManager));

        /// <summary>
        /// The Message Provider which will return values as per specified
        /// </summary>
        private static IMessageProvider messageProvider = null;

        /// <summary>
        /// Shows state of intialization, should not allow to populate more than once
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// Determines the QBOAOpenCompanyURL
        /// </summary>
        private static string QBOAOpenCompanyURL;

        /// <summary>
        /// Determines the QBOAUrlIamSwitch
        /// </summary>
        private static string QBOAUrlIamSwitch;

        /// <summary>
        /// Determines the QBOACompanyIdKey
        /// </summary>
        private static string QBOACompanyIdKey;

        /// <summary>
        /// Determines the QBODefaultSection
        /// </summary>
        private static Dictionary<string, string> defaultSection;

        /// <summary>
        /// Determines the configDictionary.
        /// </summary>
        private static Dictionary<string, object> configDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Determines the rulesMenuDetailsDictionary
        /// </summary>
        private static Dictionary<Dictionary<int, List<Dictionary<string, string>>>, Dictionary<string, string>> rulesMenuDetailsDictionary = new Dictionary<Dictionary<int, List<Dictionary<string, string>>>, Dictionary<string, string>>();

        #endregion

        #endregion


        /// <summary>
        /// Gets or sets a value indicating whether WebView Caching is enabled.
        /// </summary>
        internal static bool IsWebViewCacheEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether POST Requests should be Excluded From Caching.
        /// </summary>
        internal static bool ExcludePostRequestsFromCaching { get; set; }

        #region Public Methods

        /// <summary>
        /// Determines to populate values in memory
        /// </summary>
        /// <param name="msgProvider">IMessageProvider messageProvider</param>
        public static void InitializeConfigProperties(IMessageProvider msgProvider)
        {
            // The provider is replaced on every call, even though the file is loaded only once per
            // process.
            messageProvider = msgProvider;
            if (!isInitialized)
            {
                // The flag is set before loading, so a load that fails or throws is not retried by
                // a later call.
                isInitialized = true;
                // This runs synchronously, so callers see the pattern dictionaries and URLConfig
                // filled in when this returns.
                BootstrapFromFile();
            }
        }

        /// <summary>
        /// Returns specific configuration for class.
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        internal Dictionary<string, object> ConfigurationForClassName(string className)
        {
            // Returns null when the class has no section, or when its section is not a JSON
            // object.
            if (configDictionary.Keys.Contains(className))
            {
                return configDictionary.Where((entry) => entry.Key == className).First().Value as Dictionary<string, object>;
            }
            return null;
        }

        /// <summary>
        /// Checks if string contains the keyword
        /// </summary>
        public static bool StringContainsPattern(string pattern, string patternsDictNameForClass, string className)
        {

            Dictionary<string, object> outerDictionaryObject;
            if (!String.IsNullOrEmpty(pattern))
            {
                // configDictionary holds the raw deserialized document, filled only when a file
                // passed its checksum.
                if (configDictionary.Keys.Contains(className))
                {
                    outerDictionaryObject = configDictionary.Where((entry) => entry.Key == className).First().Value as Dictionary<string, object>;
                    if (outerDictionaryObject.Keys.Contains(patternsDictNameForClass))
                    {
                        // The lookup is an exact, case-sensitive key match in the class's named
                        // sub-object, not a substring search.
                        var innerconfig = outerDictionaryObject.Where((entry) => entry.Key == patternsDictNameForClass).First().Value as Dictionary<string, object>;
                        if (innerconfig.Keys.Contains(pattern))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// GetMenuConfigDictionary
        /// </summary>
        /// <returns>QBOMenuConfigDictionary rulesMenuConfigDictionary</returns>
        public Dictionary<Dictionary<int, List<Dictionary<string, string>>>, Dictionary<string, string>> GetMenuConfigDictionary()
        {
            // This is the live static dictionary, not a copy. Each key is a rules dictionary
            // matched by reference, so callers enumerate the entries instead of looking them up.
            return rulesMenuDetailsDictionary;
        }

        /// <summary>
        /// Get  the collection of Dictionary for the respective key.
        /// </summary>
        /// <param name="keyString"></param>
        /// <returns></returns>
        internal Dictionary<string, string> GetDictionary(string keyString)
        {
            // Any key not listed here returns null, including the obsolete-version switches, which
            // are published only through URLConfig.
            switch (keyString)
            {
                case "QB_SIGNUP_LAUNCH_EXTERNAL_URL_PATTERNS":
                    return QBOSignupLaunchExternalUrlPatterns;

                case "QB_SIGNUP_SIGN_IN_URL_PATTERNS":
                    return QBOSignupSignInUrlPatterns;

                case "QBO_UI_CACHE_PATTERNS":
                    return qboUICachePatterns;

                case "QBO_DATA_CACHE_PATTERNS":
                    return qboDataCachePatterns;

                case "QBO_DATA_CACHE_VERSIONED_PATTERNS":
                    return qboDataCacheVersionedPatterns;

                case "QBO_CACHE_DOMAINS":
                    return qboCacheDomains;

                case "QBO_REFRESH_EXCLUDE_PATTERNS":
                    return qboRefreshExcludePatterns;

                case "QBO_EXCLUDE_CACHE_PATTERNS":
                    return qboExcludeCachePatterns;

                case "QB_SIGNUP_URL_PATTERNS":
                    return QBOSignUpUrlPatterns;

                case "QB_NO_PAGE_READY_MESSAGE_URL_PATTERNS":
                    return QBONoPageReadyUrlPatterns;

                case "QB_OAUTH_URL_PATTERNS":
                    return QBOOauthUrlPatterns;

                default:
                    return null;
            }
        }
        #endregion

        #region Private Member functions

        /// <summary>
        /// Method used to Initialize the settings from config.json file 
        /// </summary>
        private static void BootstrapFromFile()
        {
            string configFileName = System.IO.Path.Combine(UtilityMethods.GetQBWinClientDocumentPath(), "config", "config.json");

            // we first try to read from the documents config folder
            string resultContent = ReadConfigurationFile(configFileName);
            // The copy in the user's documents folder takes precedence. The copy beside the
            // executable is read only when the first one is missing, fails decryption or checksum,
            // or is empty.
            if (string.IsNullOrEmpty(resultContent))
            {
                // config.json not found or corrupted there, try to read from the application folder
                configFileName = Path.Combine(UtilityMethods.GetQBWinClientExePath(), "config.json");
                resultContent = ReadConfigurationFile(configFileName);
                if (string.IsNullOrEmpty(resultContent))
                {
                    // both config files not found or corrupted, lets break out
                    logService.Warn("QBOConfigurationManager::BootstrapFromFile(): Unable to find valid JSON config file");
                    // When neither file can be read, nothing is published to URLConfig, and the
                    // fields keep their initial values.
                    return;
                }
            }

            try
            {
                // The sections are read in this order. Every reader except the menu reader uses
                // First(), which throws InvalidOperationException when its section or a required
                // key is absent. That throw skips every later reader and AddToConfig, and any
                // dictionaries already filled stay filled.
                JsonValue jsonArray = JsonValue.Parse(resultContent);
                ReadQBOWebCachingConfigData(jsonArray);
                ReadQBOFTUWindowControllerConfigData(jsonArray);
                ReadQBOMenuManagerConfigData(jsonArray);
                ReadQBOWebViewControllerConfigData(jsonArray);
                ReadDefaultConfigData(jsonArray);
                
                // This must run after the web view controller and default sections have been read,
                // because it publishes the values they set.
                AddToConfig();
            }
            catch (Exception exp)
            {
                ExceptionHandlerModel.HandleModelException(exp, "QBOConfigurationManager");
                // A configuration failure is reported as an analytics crash event under the
                // caching category.
                Features.Analytics.QBAnalyticsWebTracker.Instance.TrackEvent(Features.Analytics.QBDAnalyticsEvent.CATEGORY_CACHING, Features.Analytics.QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(exp.Message, exp.StackTrace));
            }
        }

        /// <summary>
        /// Method used for reading the default section from config.json
        /// </summary>
        /// <param name="jsonArray">containg whole json doc</param>
        private static void ReadDefaultConfigData(JsonValue jsonArray)
        {
            defaultSection = new Dictionary<string, string>();
            // The "default" section is required. Each of its values must be an object whose
            // members become URLConfig entries.
            JsonObject defaultData = new JsonObject
              (jsonArray.Where((entry) => entry.Key == "default").First());
            foreach (JsonValue configData in defaultData.Values)
            {
                JsonObject configObj = new JsonObject(configData);
                foreach (var defaultConfigKey in configObj.Keys)
                {
                    var value = configObj.Where((entry) => entry.Key == defaultConfigKey).First().Value.ToString().Trim('\"');
                    value = value.Replace("\\", "");
                    // Add throws ArgumentException on a key repeated across the default objects,
                    // which aborts the remaining load.
                    defaultSection.Add(defaultConfigKey, value);
                }
            }
        }

         /// <summary>
        /// Method used for reading QBOWebViewController from config.json
        /// </summary>
        /// <param name="jsonArray">containg whole json doc</param>
        private static void ReadQBOWebViewControllerConfigData(JsonValue jsonArray)
        {
            JsonObject qboWebViewControllerData = new JsonObject
                                       (jsonArray.Where((entry) => entry.Key == "QBOWebViewController").First());
            foreach (JsonValue configData in qboWebViewControllerData.Values)
            {
                JsonObject configObj = new JsonObject(configData);
                // The company id key and both switch URLs are required in every object of this
                // section. The last object read wins.
                var contextCompanyIdKey = (configObj.Where((entry) => entry.Key == "QBA_SWITCH_CONTEXT_COMPANY_ID_KEY").First());
                QBOACompanyIdKey = contextCompanyIdKey.Value.ToString().Trim('\"');
                var switchData = (configObj.Where((entry) => entry.Key == "QBA_SWITCH_CONTEXT_URL_PATTERNS").First());

                JsonObject obj = new JsonObject(switchData.Value);

                var urlOpenConfig = (obj.Where((entry) => entry.Key == "QBA_URL_OPEN_COMPANY").First());
                QBOAOpenCompanyURL = urlOpenConfig.Value.ToString().Trim('\"');

                QBOAUrlIamSwitch = obj.Where((entry) => entry.Key == "QBO_URL_IAM_SWITCH").First().Value.ToString().Trim('\"');              
            }
        }

        /// <summary>
        /// Method used for reading QBOFTUWindowController from config.json
        /// </summary>
        /// <param name="jsonArray">containg whole json doc</param>
        private static void ReadQBOFTUWindowControllerConfigData(JsonValue jsonArray)
        {
            JsonObject qboFTUWindowControllerData = new JsonObject
                                       (jsonArray.Where((entry) => entry.Key == "QBOFTUWindowController").First());
            foreach (JsonValue configData in qboFTUWindowControllerData.Values)
            {
                JsonObject configObj = new JsonObject(configData);

                var signupQaUrl = (configObj.Where((entry) => entry.Key == "QBO_SIGNUP_URL_QA").First());
                // These signup values are stored as ToString returns them, with no trimming of
                // quotes.
                QBOSignUpQAUrl = signupQaUrl.Value.ToString();

                var signupE2EUrl = (configObj.Where((entry) => entry.Key == "QBO_SIGNUP_URL_E2E").First());
                QBOSignUpE2EUrl = signupE2EUrl.Value.ToString();

                var signupProdUrl = (configObj.Where((entry) => entry.Key == "QBO_SIGNUP_URL_PROD").First());
                QBOSignUpProdUrl = signupProdUrl.Value.ToString();

                //Node for Browser Signup url
                var browserSignupQaUrl = (configObj.Where((entry) => entry.Key == "QBO_BROWSER_SIGNUP_URL_QA").First());
                QBOBrowserSignUpQAUrl = browserSignupQaUrl.Value.ToString();

                var browserSignupE2EUrl = (configObj.Where((entry) => entry.Key == "QBO_BROWSER_SIGNUP_URL_E2E").First());
                QBOBrowserSignUpE2EUrl = browserSignupE2EUrl.Value.ToString();

                QBOBrowserSignUpProdUrl = (configObj.Where((entry) => entry.Key == "QBO_BROWSER_SIGNUP_URL_PROD").First()).Value.ToString();

                // The pattern keys are optional, and entries from every object are added to the
                // same dictionaries.
                SetDictionaryWithConfigFileData(configObj, "QB_SIGNUP_LAUNCH_EXTERNAL_URL_PATTERNS", QBOSignupLaunchExternalUrlPatterns);
                SetDictionaryWithConfigFileData(configObj, "QB_SIGNUP_SIGN_IN_URL_PATTERNS", QBOSignupSignInUrlPatterns);
                SetDictionaryWithConfigFileData(configObj, "QB_SIGNUP_URL_PATTERNS", QBOSignUpUrlPatterns);
                SetDictionaryWithConfigFileData(configObj, "QB_NO_PAGE_READY_MESSAGE_URL_PATTERNS", QBONoPageReadyUrlPatterns);
                SetDictionaryWithConfigFileData(configObj, "QB_OAUTH_URL_PATTERNS", QBOOauthUrlPatterns);
         
                try
                {
                    //read maya killer switches info
                    SetDictionaryWithConfigFileData(configObj, "QB_MAYA_KILLER_SWITCH", MayaKillerSwitchPatterns);

                    // The obsolete-version settings are published only when Enable, Message and
                    // Versions are all present. A partial set publishes nothing.
                    if (MayaKillerSwitchPatterns != null && MayaKillerSwitchPatterns.Count > 0 &&
                        MayaKillerSwitchPatterns.Keys.Contains("Enable") &&
                        MayaKillerSwitchPatterns.Keys.Contains("Message") &&
                        MayaKillerSwitchPatterns.Keys.Contains("Versions"))
                    {
                        URLConfig.AddToMap("ENABLE_OBSOLETE_VERSION", MayaKillerSwitchPatterns["Enable"]);
                        URLConfig.AddToMap("OBSOLETE_VERSION_MESSAGE", MayaKillerSwitchPatterns["Message"]);
                        URLConfig.AddToMap("OBSOLETE_VERSIONS", MayaKillerSwitchPatterns["Versions"]);
                    }
                }
                catch (Exception e)
                {
                    // A malformed switch block is logged and swallowed, so the rest of the load
                    // continues.
                    logService.Info("QBOConfigurationManager::ReadConfigurationFile(), No information available about latest app version. exception: " + e.Message);
                    ExceptionHandlerModel.HandleModelException(e, "QBConfigurationManager");
                }
            }
        }


        /// <summary>
        /// Method used for reading QBOMenuManager data from config.json
        /// </summary>
        /// <param name="jsonArray">containg whole json doc</param>
        private static void ReadQBOMenuManagerConfigData(JsonValue jsonArray)
        {
            try
            {
                // The menu section is optional. When it is absent, or anything inside it fails, no
                // menu rules are loaded and the remaining sections still load.
                JsonObject qboMenuManagerData = jsonArray.Where((entry) => entry.Key == "QBOMenuManager").ToList().Count > 0 ? new JsonObject(jsonArray.Where((entry) => entry.Key == "QBOMenuManager").First()) : null;
                if (qboMenuManagerData != null && qboMenuManagerData.Count > 0)
                {
                    // Only the first object under QBOMenuManager is examined for
                    // MenuUpdateForSkuOrUserType.
                    JsonObject menuVoConfigData = qboMenuManagerData.Values.ElementAt(0).Where((entry) => entry.Key == "MenuUpdateForSkuOrUserType").ToList().Count > 0 ? new JsonObject(qboMenuManagerData.Values.ElementAt(0).Where((entry) => entry.Key == "MenuUpdateForSkuOrUserType").First()) : null;
                    if (menuVoConfigData != null && menuVoConfigData.Count > 0)
                    {
                        JsonValue menuStatusUpdateRules = menuVoConfigData.Values.ElementAt(0);
                        // ruleId carries on across rule groups, so rule ids stay unique across the
                        // whole menu configuration, not only within a group.
                        int ruleId = 0;
                        foreach (KeyValuePair<string, JsonValue> ruleData in menuStatusUpdateRules)
                        {
                            // Dictionary of Ruleids and List of Structure Dictionary of condition and target for that rule
                            var rulesDictionary = new Dictionary<int, List<Dictionary<string, string>>>();

                            JsonObject rulesObj = ruleData.Value.Where((entry) => entry.Key == "Rule").ToList().Count > 0 ? new JsonObject(ruleData.Value.Where((entry) => entry.Key == "Rule").First()) : null; 
                                // A group without a Rule entry gets an empty rules dictionary but
                                // is still stored with its menus.
                                ruleId = ProcessMenuStatusUpdateRules(rulesDictionary, rulesObj, ruleId);

                            var menusDictionary = new Dictionary<string, string>();
                            JsonObject menuObj = ruleData.Value.Where((entry) => entry.Key == "MenuDetails").ToList().Count > 0 ? new JsonObject(ruleData.Value.Where((entry) => entry.Key == "MenuDetails").First()) : null; 
                                ProcessMenuStatusUpdateMenuDetails(menusDictionary, menuObj);

                            if (rulesDictionary != null && menusDictionary != null)
                            {
                                // Each pair links the conditions of one group to the menu items
                                // they affect.
                                rulesMenuDetailsDictionary.Add(rulesDictionary, menusDictionary);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                logService.Info("QBOConfigurationManager::ReadQBOMenuManagerConfigData(), Exception: " + exp.Message);
                ExceptionHandlerModel.HandleModelException(exp, "QBConfigurationManager");
            }
        }

        /// <summary>
        /// Method used for reading and processing the json menu details data from config.json
        /// </summary>
        /// <param name="menusDictionary">menusDictionary</param>
        /// <param name="menuObj">menuObj</param>
        private static void ProcessMenuStatusUpdateMenuDetails(Dictionary<string, string> menusDictionary, JsonObject menuObj)
        {
            if (menuObj != null && menuObj.Count > 0)
            {
                // Only the first value under MenuDetails is read. Each of its members may hold a
                // MenuItem.
                JsonObject menuStatusDetailsObj = new JsonObject(menuObj.Values.ElementAt(0));

                foreach (JsonValue menuItemConfigData in menuStatusDetailsObj.Values)
                {
                    JsonObject menuItemConfigObj = menuItemConfigData.Where((entry) => entry.Key == "MenuItem").ToList().Count > 0 ? new JsonObject(menuItemConfigData.Where((entry) => entry.Key == "MenuItem").First()) : null; 
                    ProcessMenuStatusUpdateMenuItem(menusDictionary, menuItemConfigObj);
                }
            }
        }

        /// <summary>
        /// Method used for reading and processing the json menu item data from config.json
        /// </summary>
        /// <param name="menusDictionary">menusDictionary</param>
        /// <param name="menuItemObj">menuItemObj</param>
        /// <param name="menuActionString">menuActionString</param>
        /// <param name="parentMenu">parentMenu</param>
        private static void ProcessMenuStatusUpdateMenuItem(Dictionary<string, string> menusDictionary, JsonObject menuItemObj, string menuActionString = "", string parentMenu = "")
        {
            if (menuItemObj != null && menuItemObj.Count > 0)
            {
                JsonObject menuStatusItemDetailsObj = new JsonObject(menuItemObj.Values.ElementAt(0));
                JsonObject menuStatusItemObj = new JsonObject(menuStatusItemDetailsObj.Where((entry) => entry.Key == "Name").First());
                // Quotes are removed from the JSON text, so "Print" becomes Print.
                string menuStatusKey = menuStatusItemObj.First().Value.ToString().Replace("\"", string.Empty);
                if (!string.IsNullOrEmpty(parentMenu))
                {
                    // Child keys are qualified by their parent. A parent File with child Print
                    // gives File~~Print, and deeper levels chain further.
                    menuStatusKey = parentMenu + "~~" + menuStatusKey;
                }

                var menuActionObj = menuStatusItemDetailsObj.Where((entry) => entry.Key == "action").ToList().Count > 0 ? new JsonObject(menuStatusItemDetailsObj.Where((entry) => entry.Key == "action").First()) : null; 
                if (menuActionObj != null && menuActionObj.Count > 0)
                {
                    // An item without its own action inherits the action string passed down from
                    // its parent.
                    menuActionString = menuActionObj.First().Value.ToString().Replace("\"", string.Empty);
                }

                if (menuStatusItemDetailsObj.Where((entry) => entry.Key == "children").ToList().Count > 0)
                {
                    JsonObject menuItemSpecialConditionObj = menuStatusItemDetailsObj.Where((entry) => entry.Key == "specialCondition").ToList().Count > 0 ? new JsonObject(menuStatusItemDetailsObj.Where((entry) => entry.Key == "specialCondition").First()) : null; 
                    if (menuItemSpecialConditionObj != null && menuItemSpecialConditionObj.Count > 0 && menuItemSpecialConditionObj.First().Value.ToString().Replace("\"", string.Empty).Equals("except"))
                    {
                        // The except condition prefixes the action with ~ before it is handed to
                        // the children. For example, disable becomes ~disable for every child.
                        menuActionString = "~" + menuActionString;
                    }

                    // An item with children is not stored itself; only its leaf descendants are.
                    ProcessMenuStatusUpdateMenuChildren(menusDictionary, menuStatusItemDetailsObj, menuStatusKey, menuActionString);
                }
                else
                {
                    // Leaf keys must be unique within a group, because Add throws on a repeat and
                    // aborts the menu load.
                    menusDictionary.Add(menuStatusKey, menuActionString);
                }
            }
        }

        /// <summary>
        /// Method used for reading and processing the json menu children data from config.json
        /// </summary>
        /// <param name="menusDictionary">menusDictionary</param>
        /// <param name="menuItemConfigObj">menuItemConfigObj</param>
        /// <param name="parentMenu">parentMenu</param>
        /// <param name="menuActionString">menuActionString</param>
        private static void ProcessMenuStatusUpdateMenuChildren(Dictionary<string, string> menusDictionary, JsonObject menuItemConfigObj, string parentMenu, string menuActionString = "")
        {
            JsonObject menuChildrenObj = menuItemConfigObj.Where((entry) => entry.Key == "children").ToList().Count > 0 ? new JsonObject(menuItemConfigObj.Where((entry) => entry.Key == "children").First()) : null; 
            if (menuChildrenObj != null && menuChildrenObj.Count > 0)
            {
                // Only the first value under children is read. Each member of that object is one
                // child item.
                JsonObject childObj = new JsonObject(menuChildrenObj.Values.ElementAt(0));
                foreach (KeyValuePair<string, JsonValue> childMenu in childObj)
                {
                    JsonObject menuObj = new JsonObject(childMenu.Value);
                    ProcessMenuStatusUpdateMenuItem(menusDictionary, menuObj, menuActionString, parentMenu);
                }
            }
        }

        /// <summary>
        /// Method used for reading and processing the json rule data from config.json
        /// </summary>
        /// <param name="rulesDictionary">rulesDictionary</param>
        /// <param name="ruleObj">ruleObj</param>
        /// <param name="ruleId">ruleId</param>
        private static int ProcessMenuStatusUpdateRules(Dictionary<int, List<Dictionary<string, string>>> rulesDictionary, JsonObject ruleObj, int ruleId)
        {
            if (ruleObj != null && ruleObj.Count > 0)
            {
                JsonObject rulesObj = new JsonObject(ruleObj.Values.ElementAt(0));
                foreach (JsonValue rule in rulesObj.Values)
                {
                    // Each top-level rule gets its own list of condition dictionaries.
                    List<Dictionary<string, string>> ruleList = new List<Dictionary<string, string>>();
                    ruleId = ProcessMenuStatusUpdateRuleInstance(ruleList, ruleId, rule);
                    // The key is the id after the instance was processed, so ids start at 1.
                    // Starting from 0, a single rule is stored under 1 and the next rule under 2.
                    rulesDictionary.Add(ruleId, ruleList);
                }
            }

            return ruleId;
        }

        /// <summary>
        /// Method used for reading and processing the json rule instance data from config.json
        /// </summary>
        /// <param name="ruleList">ruleList</param>
        /// <param name="ruleId">ruleId</param>
        /// <param name="ruleInstance">ruleInstance</param>
        /// <param name="isPartOfMultipleRules">isPartOfMultipleRules</param>
        private static int ProcessMenuStatusUpdateRuleInstance(List<Dictionary<string, string>> ruleList, int ruleId, JsonValue ruleInstance, bool isPartOfMultipleRules = false)
        {
            JsonObject rulesTypeObj = new JsonObject(ruleInstance.Where((entry) => entry.Key == "RuleType").First());
            string ruleType = rulesTypeObj.Values.First().ToString().Replace("\"", string.Empty);

            // A MultipleConditions rule puts all of its sub-conditions in one list under one id.
            if (ruleType.Equals("MultipleConditions"))
            {
                JsonObject ruleDetailsObj = new JsonObject(ruleInstance.Where((entry) => entry.Key == "RuleDetails").First());
                if (ruleDetailsObj != null && ruleDetailsObj.Count > 0)
                {
                    JsonObject multipleRuleDetailsObj = new JsonObject(ruleDetailsObj.Values.ElementAt(0));

                    // List of conditions and target for each rule
                    foreach (JsonValue ruleDetails in multipleRuleDetailsObj.Values)
                    {
                        isPartOfMultipleRules = true;
                        // The nested call's returned id is discarded, so sub-conditions do not
                        // advance the id. The whole group advances it only once, below.
                        ProcessMenuStatusUpdateRuleInstance(ruleList, ruleId, ruleDetails, isPartOfMultipleRules);
                    }

                    // The id advances only when RuleDetails is non-empty. An empty one leaves the
                    // id unchanged, and the caller's Add then reuses the previous key.
                    ruleId++;
                }

                return ruleId;
            }
            else
            {
                // RuleType and RuleDetails are required on every rule instance, because First()
                // throws when either is missing.
                JsonObject ruleDetails = new JsonObject(ruleInstance.Where((entry) => entry.Key == "RuleDetails").First());

                // List of conditions for each rule
                if (ruleDetails != null && ruleDetails.Count > 0)
                {
                    // Structure Dictionary of condition and target
                    var ruleDetailsDictionary = new Dictionary<string, string>();
                    JsonObject eachRuleDetails = new JsonObject(ruleDetails.Values.ElementAt(0));

                    // Condition
                    JsonObject basedOnObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "BasedOn").First());
                    // BasedOn names the condition and becomes the dictionary key. Only one
                    // condition is stored per dictionary.
                    string basedOn = basedOnObj.Values.First().ToString().Replace("\"", string.Empty);

                    // Target
                    JsonObject valueObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "value").First());
                    string value = valueObj.Values.First().ToString().Replace("\"", string.Empty);
                    JsonObject keyObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "key").ToList());
                    if (keyObj != null && keyObj.Count > 0)
                    {
                        keyObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "key").ToList());
                        string key = keyObj.Values.First().ToString().Replace("\"", string.Empty);
                        // The optional key is prefixed to the target. Key region with value US
                        // gives region~~US.
                        value = key + "~~" + value;
                    }

                    JsonObject keySpecialConditionObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "specialCondition").ToList());
                    if (keySpecialConditionObj != null && keySpecialConditionObj.Count > 0)
                    {
                        keySpecialConditionObj = new JsonObject(eachRuleDetails.Where((entry) => entry.Key == "specialCondition").ToList());
                        string specialCondition = keySpecialConditionObj.Values.First().ToString().Replace("\"", string.Empty);
                        if (specialCondition.Equals("reverse"))
                        {
                            // The reverse condition marks the target with a leading ~. Continuing
                            // the example, it gives ~region~~US.
                            value = "~" + value;
                        }
                    }

                    ruleDetailsDictionary.Add(basedOn, value);

                    ruleList.Add(ruleDetailsDictionary);
                    // Each single rule consumes one id, even when it is a sub-condition of a
                    // multiple rule.
                    ruleId++;
                }

                return ruleId;
            }
        }

        /// <summary>
        /// Method used for reading QBOWebCachingManager from config.json
        /// </summary>
        /// <param name="jsonArray">containg whole json doc</param>
        private static void ReadQBOWebCachingConfigData(JsonValue jsonArray)
        {
            // The caching section is required, and QBO_ENABLE_WEBVIEW_CACHE,
            // QBO_CACHE_EXPIRE_TIMEINTERVAL and QBO_CACHE_DELETE_TIMEINTERVAL are required in each
            // of its objects.
            JsonObject qboWebCachingManagerData = new JsonObject(jsonArray.Where((entry) => entry.Key == "QBOWebCachingManager").First());

            foreach (JsonValue cacheManagerConfigData in qboWebCachingManagerData.Values)
            {
                JsonObject cacheConfigObj = new JsonObject(cacheManagerConfigData);

                // WebView caching is enabled only when QBO_ENABLE_WEBVIEW_CACHE is set to "YES"
                var isWebviewCacheEnabled = (cacheConfigObj.Where((entry) => entry.Key == "QBO_ENABLE_WEBVIEW_CACHE").First());
                // The explicit string cast throws when the JSON value is not a string. The
                // comparison ignores case, so yes and Yes also enable caching.
                if (((string)isWebviewCacheEnabled.Value).Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    // This is only ever set to true here. Any other value leaves the flag at its
                    // previous value.
                    IsWebViewCacheEnabled = true;
                }

                //Read Expire caching time interval from config file
                var cacheExpireTimeIntervalConfig = (cacheConfigObj.Where((entry) => entry.Key == "QBO_CACHE_EXPIRE_TIMEINTERVAL").First());
                JsonValue cacheExpiryTI = cacheExpireTimeIntervalConfig.Value;
                // Quotes are stripped so both "300" and 300 parse. A value that is negative,
                // non-numeric or too large for uint falls back to 120.
                if (!uint.TryParse(cacheExpiryTI.ToString().Replace("\"", string.Empty), out cacheExpireTimeInterval))
                {
                    cacheExpireTimeInterval = 120;
                }

                //Read cache delete time interval from config file  
                var cacheDeleteTimeIntervalConfig = (cacheConfigObj.Where((entry) => entry.Key == "QBO_CACHE_DELETE_TIMEINTERVAL").First());
                JsonValue cacheDeleteTI = cacheDeleteTimeIntervalConfig.Value;
                // A value that cannot be parsed as ulong falls back to 1296000.
                if (!ulong.TryParse(cacheDeleteTI.ToString().Replace("\"", string.Empty), out cacheDeleteTimeInterval))
                {
                    cacheDeleteTimeInterval = 1296000;
                }

                // Check to see if flag is explicitely set to 'NO' or not specified in which case default behavior should be to allow POST requests to get cached.
                // By default POST Requests are allowed to get cached.
                try
                {
                    // This key is optional. When it is absent, First() throws, the catch below
                    // handles it, and POST requests stay cacheable.
                    var excludePostRequestsFromCaching = (cacheConfigObj.Where((entry) => entry.Key == "QBO_EXCLUDE_POST_REQUESTS").First()).Value;
                    if(((string) excludePostRequestsFromCaching).Equals("YES", StringComparison.OrdinalIgnoreCase))
                    {
                        ExcludePostRequestsFromCaching = true;
                    }
                }
                catch (Exception qboWebCachingError)
                {
                    ExceptionHandlerModel.HandleModelException(qboWebCachingError, "QBConfigurationManager");
                }

                // read UI caching, data caching, versioned caching, exlcude cache and refresh exclude patterns from config file
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_UI_CACHE_PATTERNS", qboUICachePatterns);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_DATA_CACHE_PATTERNS", qboDataCachePatterns);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_DATA_CACHE_VERSIONED_PATTERNS", qboDataCacheVersionedPatterns);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_CACHE_DOMAINS", qboCacheDomains);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_REFRESH_EXCLUDE_PATTERNS", qboRefreshExcludePatterns);
                SetDictionaryWithConfigFileData(cacheConfigObj, "QBO_EXCLUDE_CACHE_PATTERNS", qboExcludeCachePatterns);
            }
        }

        /// <summary>
        /// Method used to add values to config
        /// </summary>
        private static void AddToConfig()
        {
            // Add elements to Config
            URLConfig.AddToMap("QBA_COMPANY_ID_KEY", QBOACompanyIdKey);             
            // These values were set by the web view controller reader. If that reader did not run,
            // they are still null here.
            URLConfig.AddToMap("QBA_URL_OPEN_COMPANY", QBOAOpenCompanyURL);        
            URLConfig.AddToMap("QBO_URL_IAM_SWITCH", QBOAUrlIamSwitch);

            // Every entry in the default section is published under its own key. A key that
            // matches one published above goes to URLConfig with whatever AddToMap does on a
            // repeat.
            foreach (var configKey in defaultSection.Keys)
            {
                URLConfig.AddToMap(configKey, defaultSection[configKey]);
            }
        }

        /// <summary>
        /// Method used to set the respective dictionary with the key provided.
        /// </summary>
        /// <param name="cacheConfigObj"></param>
        /// <param name="keyString"></param>
        /// <param name="inputDictionary"></param>
        private static void SetDictionaryWithConfigFileData(JsonObject cacheConfigObj, string keyString, Dictionary<string, string> inputDictionary)
        {
            var patternElementVal = (from patternelement in cacheConfigObj
                                     where patternelement.Key == keyString
                                     select patternelement).FirstOrDefault();

            // FirstOrDefault on the pair type yields a pair with a null Key when the section is
            // absent, so a missing section adds nothing.
            if (patternElementVal.Key != null)
            {
                JsonObject patternElementObj = new JsonObject((from patternElementnode in cacheConfigObj
                                                               where patternElementnode.Key == keyString
                                                               select patternElementnode).First().Value);

                if (patternElementObj != null)
                {
                    foreach (KeyValuePair<string, JsonValue> patternItem in patternElementObj)
                    {
                        // Every pattern value must be a JSON string, or the cast throws. The keys
                        // must also be new to the target dictionary, or Add throws.
                        inputDictionary.Add(patternItem.Key, (string)patternItem.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Method to read the configuration file and return its contents.
        /// </summary>
        /// <param name="configFileName"></param>
        /// <returns></returns>
        private static string ReadConfigurationFile(string configFileName)
        {
            string contents = string.Empty;
            if (string.IsNullOrEmpty(configFileName))
            {
                logService.Error("QBOConfigurationManager::ReadConfigurationFile(), config File Name is null or empty.");
                return null;
            }
            else if (!File.Exists(configFileName))
            {
                logService.Warn("QBOConfigurationManager::ReadConfigurationFile(): Unable to find JSON config file, path:" + configFileName);
                return null;
            }

            try
            {
                // The encrypted file is decrypted into a temporary file, and from here on
                // configFileName refers to that plain copy.
                configFileName = DecryptConfigFile(configFileName);
                if (!string.IsNullOrEmpty(configFileName))
                {
                    using (var sr = new StreamReader(configFileName))
                    {
                        if (!sr.EndOfStream)
                        {
                            contents = sr.ReadToEnd();
                            // The checksum is computed on the decrypted text. If it fails, the
                            // text is dropped, so null is returned and the caller tries the next
                            // location, and configDictionary is left unchanged.
                            if (!Checksum.GenerateChecksumFromJsonContent(contents).IsChecksumOk)
                            {
                                logService.Error("QBOConfigurationManager::ReadConfigurationFile(), Tempered config File detected.");
                                contents = null;
                            }
                            else
                            {
                                // This parse only validates the text. Malformed JSON throws before
                                // configDictionary is replaced, so the previous dictionary
                                // survives.
                                JsonValue.Parse(contents);

                                using (var sr2 = new StreamReader(configFileName))
                                {
                                    if (!sr2.EndOfStream)
                                    {
                                        // Create a dictionary to hold the parsed data.
                                        JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                                        // The whole document replaces configDictionary, which is
                                        // what ConfigurationForClassName and StringContainsPattern
                                        // search.
                                        configDictionary = jsSerializer.Deserialize<Dictionary<string, object>>(sr2.ReadToEnd());
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty decrypted file leaves contents empty, so null is returned
                            // and the caller tries the next location.
                            logService.Error("QBOConfigurationManager::ReadConfigurationFile(): Read failed- JSON config file, path:" + configFileName);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Decryption, read and parse errors are logged and swallowed. Any text already
                // read is dropped, so the caller tries the next location.
                logService.Error("QBOConfigurationManager::ReadConfigurationFile(), Suppressing Exception, Unable to read the config File:" + configFileName);
                ExceptionHandlerModel.HandleModelException(exp, "QBOConfigurationManager");
                contents = null;
            }

            // The temporary plain copy is removed on every path after a decryption attempt,
            // whether it succeeded or failed.
            DeleteDecrytedConfigFile();

            // Empty text is turned into null, so callers only need to check for null or empty.
            if (!string.IsNullOrEmpty(contents))
            {
                return contents;
            }

            return null;
        }

        /// <summary>
        /// called to decrypt the config encrypted file
        /// </summary>
        /// <param name="configFileName">encrypted file name</param>
        /// <returns>return decrypt file name </returns>
        private static string DecryptConfigFile(string configFileName)
        {
            // The same fixed temporary path is used for each file read, so reads must not overlap.
            string decyptFileName = Path.Combine(UtilityMethods.GetQBWinClientUserAppDataPath(), "tempconfig.json");

            // tempconfig.json is a file only exist at runtime, it is used as decryption target file
            try
            {
                // A leftover file from an earlier run is deleted first, so the existence check
                // below reflects only this decryption.
                if (File.Exists(decyptFileName))
                {
                    File.Delete(decyptFileName);
                }

                // A decryption failure is swallowed here. It shows up below as the absence of the
                // output file.
                EncryptionHelpers.ConstantDecryptUsingRfc2898DeriveBytes(configFileName, decyptFileName);
            }
            catch (Exception exp)
            {
                ExceptionHandlerModel.HandleModelException(exp, "QBConfigurationManager");
            }

            // A null result tells the caller that no readable copy exists.
            if (!File.Exists(decyptFileName))
            {
                // something wrong
                return null;
            }

            return decyptFileName;
        }

        /// <summary>
        /// Delete temporary decrypted config file, we don't need to keep it
        /// </summary>
        private static void DeleteDecrytedConfigFile()
        {
            try
            {
                string decyrptFile = Path.Combine(UtilityMethods.GetQBWinClientUserAppDataPath(), "tempconfig.json");
                // Failure to delete is logged and ignored, so it never stops configuration
                // loading.
                if (File.Exists(decyrptFile))
                {
                    File.Delete(decyrptFile);
                }
            }
            catch (Exception exp)
            {
                ExceptionHandlerModel.HandleModelException(exp, "QBConfigurationManager");
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Xilium.CefGlue;
using System.Web.Script.Serialization;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Common.Logging;

namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{
    public class QBAnalyticsWebTracker
    {
        #region Variables
        const string QA_CONFIG_TRACKING_BUCKET = "QA";      // Config#: TrackingBucket: QA - (Default)
		const string PROD_CONFIG_TRACKING_BUCKET = "PROD";  // Config#: TrackingBucket: PROD

		// Note : The analytics webpage hosts code that tracks usage events.
		//        The URL is passed with an appID that corresponds to the account where the data needs to be logged.

		//        This following code contains custom event tracking URLs for different environments
		const String ANALYTICS_WEB_URL_QA = "https://analytics-dev.example/static/analytics/simbaAnalytics.html";
		const String ANALYTICS_WEB_URL_STAGING = "https://analytics-dev.example/static/analytics/simbaAnalytics.html";
		const String ANALYTICS_WEB_URL_PROD = "https://analytics.example/static/analytics/simbaAnalytics.html";

		const String QA_TRACKING_APPID = "QA_TRACKING_APPID_PLACEHOLDER";
        const String STAGE_TRACKING_APPID = "STAGE_TRACKING_APPID_PLACEHOLDER";
        const String PROD_TRACKING_APPID = "PROD_TRACKING_APPID_PLACEHOLDER";

        const String DISTINCT_ID = "distinct_id";
        const String NAME = "name";

        const String UNKNOWN_USER = "unknown-user";

        const string ENV_DEBUG = "Debug";

        /// <summary>
        /// Holds script calls made before the browser frame has a URL; they are flushed in order
        /// with the next send.
        /// </summary>
        Queue<String> trackingQueue;                        // Queue to hold up_calls until webview handle is obtained
        CefBrowser _webViewHandle;
        private ILogService logService = new FileLogService(typeof(QBAnalyticsWebTracker));

        //Singleton Tracked User
        private static QBAnalyticsWebTracker _instance = null;
        private static readonly object _padlock = new object();
        /// <summary>
        /// TrackUser is sent once per process; it resets only on restart.
        /// </summary>
        private bool userTracked = false;                   // Bool to check  UserID has been tracked after evry retsart

        private bool closeWebView = false;

        public CefBrowser WebViewHandle
        {
            get
            {
                return this._webViewHandle;
            }

            set
            {
                _webViewHandle = value;
            }
        }

        // Public Instance
        public static QBAnalyticsWebTracker Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new QBAnalyticsWebTracker();
                    }
                    return _instance;
                }
            }
        }
        #endregion

        #region Constructors
        public QBAnalyticsWebTracker()
        {
            trackingQueue = new Queue<string>();            // create only once
            _webViewHandle = null;                          // to be set when needed by a class
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns an empty string only if formatting fails; a missing or unknown bucket falls
        /// through to the production page. Debug builds or a non-production environment always get
        /// the QA page.
        /// </summary>
        public string GetUrlString()
        {
            string strUrl = string.Empty;           // empty string is returned if the tracking bucket is absent in config file
                                                    // which results into not tracking the events

            // toUpper to make it insensitive
            string trackingBucket = URLConfig.GetUrl("TrackingBucket");

            if (!string.IsNullOrEmpty(trackingBucket))
            {
                // Upper-cased so the config value matches case-insensitively, e.g. prod becomes
                // PROD.
                trackingBucket = trackingBucket.ToUpper();
            }

            switch (trackingBucket)
            {
                case QA_CONFIG_TRACKING_BUCKET:
                    strUrl = string.Format("{0}?appID={1}", ANALYTICS_WEB_URL_QA, GetTrackingAppId(trackingBucket));
                    break;

                case PROD_CONFIG_TRACKING_BUCKET:
                    strUrl = string.Format("{0}?appID={1}", ANALYTICS_WEB_URL_PROD, GetTrackingAppId(trackingBucket));
                    break;

                default:
                    strUrl = string.Format("{0}?appID={1}", ANALYTICS_WEB_URL_PROD, GetTrackingAppId(trackingBucket));                  // default: Prod
                    break;
            }

            if (UtilityMethods.GetBuildType().Equals(ENV_DEBUG) || !IsProdQBOEnv()) //In case of Debug or Non Prod QBO Env, put flag to QA. CSD backend only has support for QA, RC and Prod URLs.
            {
                strUrl = string.Format("{0}?appID={1}", ANALYTICS_WEB_URL_QA, GetTrackingAppId(trackingBucket));
            }

            return strUrl;
        }

        // NOTE: Private Method
        private string GetTrackingAppId(string trackingBucket)
        {
            string trackingAppId = string.Empty;

            switch (trackingBucket)
            {
                case QA_CONFIG_TRACKING_BUCKET:
                    trackingAppId = QA_TRACKING_APPID;
                    break;

                case PROD_CONFIG_TRACKING_BUCKET:
                    trackingAppId = PROD_TRACKING_APPID;
                    break;

                default:
                    trackingAppId = PROD_TRACKING_APPID;                  // default: Prod
                    break;
            }

            // Same override as GetUrlString so the app id matches the chosen page.
            if (UtilityMethods.GetBuildType().Equals(ENV_DEBUG) || !IsProdQBOEnv()) //In case of Debug or Non Prod QBO Env, put flag to QA. CSD backend only has support for QA, RC and Prod URLs.
            {
                trackingAppId = QA_TRACKING_APPID;
            }

            return trackingAppId;
        }

        /// <summary>
        /// Flushes queued calls. When isClose is true, the close message is appended to this and
        /// every later send.
        /// </summary>
        public void ExecuteTrackingQueue(bool isClose)
        {
            closeWebView = isClose;
            // Execute trackingQueue wqithout any argument
            SendJavaScriptCall();
        }

        public bool TrackEvent(String category,
                               String action,
                               Dictionary<String, Object> segments = null)
        {
            try
            {
                QBAnalyticsEvent theEvent = new QBAnalyticsEvent();
                theEvent.Category = category;
                theEvent.Action = action;

                if (segments != null)
                {
                    theEvent.AddSegments(segments);
                }

                return TrackEvent(theEvent);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsWebTracker");
                return false;
            }
        }
        #endregion

        #region JavaScript Methods
        /// <summary>
        /// Sends identity only when both user id and realm id are present. distinct_id is the realm
        /// id and name is the user id.
        /// </summary>
        private bool TrackUser()
        {
            try
            {
                Dictionary<string, object> dictUserJS = QBAnalyticsUser.Instance.GetDictionary();

                if (dictUserJS != null && dictUserJS.ContainsKey(QBDAnalyticsEvent.SEGMENT_USER_ID_KEY)
                        && dictUserJS.ContainsKey(QBDAnalyticsEvent.SEGMENT_REALM_ID_KEY))
                {
                    AddOrUpdateDictKeyValue(dictUserJS, DISTINCT_ID, dictUserJS[QBDAnalyticsEvent.SEGMENT_REALM_ID_KEY]);
                    AddOrUpdateDictKeyValue(dictUserJS, NAME, dictUserJS[QBDAnalyticsEvent.SEGMENT_USER_ID_KEY]);
                    String jsonObject = new JavaScriptSerializer().Serialize(dictUserJS);

                    SendJavaScriptCall(String.Format(@"INTUIT.trackUser({0})", jsonObject));

                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsWebTracker");
            }

            return false;
        }

        private static void AddOrUpdateDictKeyValue(Dictionary<string, object> dict, string name, object value)
        {
            if (dict.ContainsKey(name))
            {
                dict[name] = value;
            }
            else
            {
                dict.Add(name, value);
            }
        }

        /// <summary>
        /// With no call given, a null is still queued while the browser is not ready. Once ready,
        /// one process message carries the queued calls first, then the new call, then the close
        /// marker, preserving order.
        /// </summary>
        private bool SendJavaScriptCall(String strJsCall = null)
        {
            // Browser not yet ready
            if (_webViewHandle == null ||
                _webViewHandle.GetMainFrame() == null ||
                _webViewHandle.GetMainFrame().Url == null)
            {
                trackingQueue.Enqueue(strJsCall);
            }
            else
            {
                // send track event msgs to Webview to track with mixpanel
                CefProcessMessage message = CefProcessMessage.Create("sc_call");

                CefListValue args = message.Arguments;
                int i = -1;

                if (trackingQueue.Count > 0)
                {
                    foreach (var x in trackingQueue)
                    {
                        // Argument indices are consecutive from zero.
                        args.SetString(++i, x);
                    }
                    trackingQueue.Clear();
                }

                if (strJsCall != null)
                {
                    args.SetString(++i, strJsCall);
                }

                if (closeWebView)
                {
                    args.SetString(++i, "close_webview_msg");
                }

                _webViewHandle.SendProcessMessage(CefProcessId.Renderer, message);
            }

            return true;
        }

        private bool TrackEvent(QBAnalyticsEvent theEvent)
        {
            // just to be sure
            int ts = (int)(System.DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

            // Seconds since the Unix epoch in UTC, e.g. 1970-01-02 00:00 gives 86400; an int
            // overflows in 2038.
            theEvent.TimeStamp = ts;

            // Event track only if the category is populated and we would have at least 1 segment
            if (!String.IsNullOrEmpty(theEvent.Category) && theEvent.Segments != null)
            {
                return ExecuteTrackingEvent(theEvent);
            }

            // Error
            return false;
        }

        /// <summary>
        /// The event's own segments take precedence over system and user properties on duplicate
        /// keys. The merge creates new dictionaries, so the shared system dictionary is not
        /// modified.
        /// </summary>
        private bool ExecuteTrackingEvent(QBAnalyticsEvent theEvent)
        {
            try
            {
                string strTrackEvent = String.Empty;
                bool result = true;

                Dictionary<string, object> dictSegment = new Dictionary<string, object>();

                // Add Common Properties & User Properties
                dictSegment = AddCommonProperties(theEvent.Segments);
                dictSegment = AddUserProperties(dictSegment);

                if (theEvent.Segments != null)
                {
                    strTrackEvent = theEvent.Category;
                }

                if (!string.IsNullOrEmpty(theEvent.Action))
                {
                    // Event name is Category_Action, e.g. Toolbar_Refresh.
                    strTrackEvent = strTrackEvent + @"_" + theEvent.Action;
                }

                if (!userTracked
                        && dictSegment.ContainsKey(QBDAnalyticsEvent.SEGMENT_USER_ID_KEY)
                        && dictSegment[QBDAnalyticsEvent.SEGMENT_USER_ID_KEY] != null)   // for first time only
                {
                    // A failed TrackUser leaves userTracked false so the next event retries; the
                    // event is still sent.
                    result = TrackUser();
                    userTracked = result;
                }

                // At this stage all properties are populated. 
                // Calculate the unique ID and add that to theEvent before serializing

                if (dictSegment.ContainsKey(QBDAnalyticsEvent.SEGMENT_REALM_ID_KEY))
                {
                    // Events without a realm are grouped under unknown-user.
                    AddOrUpdateDictKeyValue(dictSegment, DISTINCT_ID, dictSegment[QBDAnalyticsEvent.SEGMENT_REALM_ID_KEY]);
                }
                else
                {
                    AddOrUpdateDictKeyValue(dictSegment, DISTINCT_ID, UNKNOWN_USER);
                }

                theEvent.Segments = dictSegment;

                // Build Call to JS function with associated params
                String jsCall = BuildJavaScriptCall(theEvent);

                result &= SendJavaScriptCall(jsCall);

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsWebTracker");
                return false;
            }
        }

        #region Helper Methods
        
        /// <summary>
        /// helper method that generates parameter json string to be executed on the JS client side when tracking an event
        /// </summary>
        /// <param name="theEvent"></param>
        /// <returns> parameter json string of all the parameters to be executed over the JS clien tside</returns>
        private string BuildJavaScriptCall(QBAnalyticsEvent theEvent)
        {
            string jsonObject = new JavaScriptSerializer().Serialize(theEvent.GetDictionary());

            // Wrapped in an array because the page function takes a list of events.
            return String.Format(@"INTUIT.trackEvents([{0}])", jsonObject);
        }

        /// <summary>
        /// Production only when both the base URL and the configured environment say Prod.
        /// </summary>
        private static bool IsProdQBOEnv()
        {
            ///If you are in PROD. you will send Analytics to PROD_CONFIG_TRACKING_BUCKET
            ///If you are not in PROD. you will go to QA_CONFIG_TRACKING_BUCKET.
            if (UtilityMethods.GetCurrentQBOWebEnvironmentFromQBOBaseUrl() == UtilityMethods.QBOWebEnv.Prod &&
                UtilityMethods.GetCurrentQBOWebEnvironmentFromQBOEnvironment() == UtilityMethods.QBOWebEnv.Prod)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// helper method to add common properties to every JS event that is to be sent across to the web analytics
        /// </summary>
        /// <param name="dictSegment"></param>
        private Dictionary<string, object> AddCommonProperties(Dictionary<string, object> dictSegment)
        {
            Dictionary<string, object> dictSystemInfo = QBAnalyticsCommonProperties.GetDictionary();
            return ConcatDictionaries(dictSegment, dictSystemInfo);
        }

        /// <summary>
        /// helper method to add user properties to every JS event that is to be sent across to the web analytics
        /// </summary>
        /// <param name="dictSegment"></param>
        private Dictionary<string, object> AddUserProperties(Dictionary<string, object> dictSegment)
        {
            Dictionary<string, object> dictUserInfo = QBAnalyticsUser.Instance.GetDictionary();
            return ConcatDictionaries(dictSegment, dictUserInfo);
        }

        /// <summary>
        /// Keys already in dict1 are kept and matching keys from dict2 are dropped, so ToDictionary
        /// never sees duplicates.
        /// </summary>
        private static Dictionary<string, object> ConcatDictionaries(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            // Need to append dict2 to dict1
            // Since dict2 is user/common info, the items in dict1 take precedence over dict2
            // task#1 to remove properties from dict2 that is already present in dict1
            // task#2 to concat both the diff dicts

            return dict1.Concat(dict2.Where(q => !dict1.ContainsKey(q.Key)))
                        .ToDictionary(x => x.Key, x => x.Value);
        }
        #endregion
        #endregion
    }
}

/*
 * Filters and routes requests for one QBCefBrowser. GetResourceHandler chooses which loads go
 * through a caching QBCefWebResourceHandler. Each such handler is held in a static dictionary
 * under an increasing id until ReleaseStrongReference removes it. OnBeforeBrowse cancels some
 * navigations: external launches, the sign-up page trigger, the OAuth redirect in the login
 * browser, mail/tel/file links, and URLs consumed during sign-up. OnBeforeResourceLoad posts
 * BrowserProcessMessage notifications for certain frame URLs, and certificate errors cancel the
 * request. The URL fragments are static, read once from URLConfig with defaults, and shared by
 * every instance.
 */
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Model;
using System;
using System.Collections.Generic;
using Xilium.CefGlue;
using System.Web;
using System.Windows;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.Spc.Authorization;


namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    sealed class QBCefWebRequestHandler : CefRequestHandler
    {
        private static string userName = string.Empty;

        internal QBCefBrowser _core;
        /// <summary>
        /// Each fragment falls back to its default when the config value is null or empty, for
        /// example "mailto:" for mailUrl.
        /// </summary>
        private static string mailURL = string.IsNullOrEmpty(URLConfig.GetUrl("mailUrl")) ? "mailto:" : URLConfig.GetUrl("mailUrl");
        private static string telURL = string.IsNullOrEmpty(URLConfig.GetUrl("telUrl")) ? "tel:" : URLConfig.GetUrl("telUrl");
        private static string QBORecentTxn = string.IsNullOrEmpty(URLConfig.GetUrl("search?recents")) ? "search?recents" : URLConfig.GetUrl("search?recents");
        private static string formStylesURL = string.IsNullOrEmpty(URLConfig.GetUrl("formStylesUrl")) ? "formstyles" : URLConfig.GetUrl("formStylesUrl");
        private static string customizeTemplateURL = string.IsNullOrEmpty(URLConfig.GetUrl("customizeTemplates")) ? "customizetemplate" : URLConfig.GetUrl("customizeTemplates");
        private ILogService logService = new FileLogService(typeof(QBCefWebRequestHandler));

        private static string subscriptionURL = string.IsNullOrEmpty(URLConfig.GetUrl("SUBSCRIPTION_URL")) ? "/app/subscribe" : URLConfig.GetUrl("SUBSCRIPTION_URL");

        /// <summary>
        /// Filled on the first login-browser navigation and kept for the rest of the process.
        /// </summary>
        private static string iusSignupURL = string.Empty;

        /// <summary>
        /// Per instance: set to false after the first HasNextPage message and not reset here, so
        /// each handler sends that message once.
        /// </summary>
        public bool sendMessageOnlyOnce = true;
        /// <summary>
        /// Guards both the static dictionary and the id counter across threads and instances.
        /// </summary>
        public static readonly Object _reqHandlerlockInstance = new Object();

        // As CEF's handler objects are passed around in unmanaged world they must be held in managed world as long as CEF needs them
        // Keep strong reference to added requestHandlers to avoid their premature destruction by Garbage collector
        private static Dictionary<ulong, QBCefWebResourceHandler> resourceHandlersDictionary = new Dictionary<ulong, QBCefWebResourceHandler>();
        /// <summary>
        /// The first handler registered gets id 1.
        /// </summary>
        private static ulong resHandlerMaxId = 0;

        private QBCefWebRequestHandler()
        {

        }

        private IMessageProvider messageProvider;

        internal QBCefWebRequestHandler(IMessageProvider msgProvider, QBCefBrowser core)
        {
            messageProvider = msgProvider;
            _core = core;
        }

        /// <summary>
        /// Returning null lets CEF load the resource normally. That happens during sign-up, for
        /// requests the cache manager declines, and after any exception, which is also reported to
        /// analytics.
        /// </summary>
        protected override CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            try
            {
                if (QBOFTUWindowController.IsSignUpActive)
                {
                    //Don't cache signup java script Url
                    return null;
                }

				if((request != null) && (QBWebCacheManager.ShouldCacheThisRequest(request.Url, request.Method)))
                {
                    // ClientHandler gives the resource handler a route back to this handler and
                    // its core.
                    QBCefWebResourceHandler resHandler = new QBCefWebResourceHandler(messageProvider) { ClientHandler = this };

                    // As CEF's handler objects are passed around in unmanaged world they must be held in managed world as long as CEF needs them
                    // Keep strong reference to added requestHandlers to avoid their premature destruction by Garbage collector
                    AddStrongReference(resHandler);

                    return resHandler;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebRequestHandler");
                QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_CACHING, QBDAnalyticsEvent.ACTION_APP_MAY_HAVE_CRASHED, UtilityMethods.GetAppCrashSegment(ex.Message, ex.StackTrace));
            }

            return null;
        }
        /// <summary>
        /// Called when a frame is created via GetResource
        /// </summary>
        protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect)
        {
            if (request != null)
            {
                string url = request.Url;

                if (url != null && QBOFTUWindowController.ShouldLaunchExternal(url))
                {
                    HandleRequestInExternalBrowser(url);
                    return true;
                }

                if (_core.isLoginBrowser && (url != null))
                {

                    // The sign-up page fragment is resolved once: the "SignUpHtml" config value,
                    // else "SignUp.html".
                    if (string.IsNullOrEmpty(iusSignupURL))
                    {
                        if (string.IsNullOrEmpty(iusSignupURL))//if the config file does not have older punch url then use new punchUrl
                            iusSignupURL = URLConfig.GetUrl("SignUpHtml");
                        if (string.IsNullOrEmpty(iusSignupURL)) //return for null eror
                            iusSignupURL = "SignUp.html";
                    }
					// Matching the sign-up page turns on sign-up mode, which GetResourceHandler
					// and the popup handler also check.
					if (url.Contains(iusSignupURL))
                    {
                        QBOFTUWindowController.IsSignUpActive = true;
                    }
                    else if (QBOFTUWindowController.IsOauthUrl(url))
                    {
                        // Turning off 'launch external' logic on "Log in" screen
                        // Intercept OAuth response, and trigger sign in flow.
                        string directOauthUrl = "https://oauth.example/nativeredirect/v1";
                        if (!string.IsNullOrEmpty(url))
                        {
                            var urlBeforeParams = url.Split('?')[0];
                            if (string.Compare(urlBeforeParams, directOauthUrl, StringComparison.OrdinalIgnoreCase) == 0)
                            {

                                var authorizationClient = AuthorizationClientFactory.CreateAuthorizationClient();
                                // The sign-in call is started without waiting for it, and the
                                // navigation is cancelled.
                                authorizationClient.SignInWithWebAuthorizationResponseAsync(new Uri(url));
                                return true;
                            }
                        }
                    }

                }

            }
            if (request != null && request.Url != null)
            {
                // The mail and tel checks are substring tests anywhere in the URL; file URLs are
                // blocked only by prefix.
                if (request.Url.Contains(mailURL) || request.Url.Contains(telURL) || request.Url.StartsWith("file://"))
                {
                    return true;
                }
            }

            if (QBOFTUWindowController.IsSignUpActive)
            {
                bool directOAuthUrl = false;
                bool processRequestUrl = false;

                // In sign-up mode, a URL the controller consumes is cancelled, whatever the out
                // values are.
                if (QBOFTUWindowController.HandleUrlRequest(request.Url, out directOAuthUrl, out processRequestUrl))
                {
                    return true;
                }
            }

            return base.OnBeforeBrowse(browser, frame, request, isRedirect);
        }

        private void HandleRequestInExternalBrowser(string url)
        {
            if (url != null && url.Contains("nativeapp/external"))
            {
                Uri uri = new Uri(url);
                url = HttpUtility.ParseQueryString(uri.Query).Get("url");
            }

            if (!string.IsNullOrEmpty(url))
            {
                // Only http and https targets are passed to the external browser.
                if (!IsWebUrl(url))
                {
                    logService.Error("QBOCefWebrequestHandler::OnBeforeBrowse(), LaunchExternal call received an unsupported url scheme.");
                }
                else if (!UtilityMethods.OpenUrlInExternalBrowser(url))
                {
                    logService.Error("QBOCefWebrequestHandler::OnBeforeBrowse(), Unable to open in external browser.");
                }
            }
            else
            {
                logService.Error("QBOCefWebrequestHandler::OnBeforeBrowse(),LaunchExternal call received a null url.");
            }
        }

        /// <summary>
        /// True only for absolute http or https URIs.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Only the first matching branch runs, and every path returns the base result except the
        /// sign-up POST case. That case returns false directly, which lets the load continue.
        /// </summary>
        protected override bool OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            bool directOAuthUrl = false;
            bool processRequestUrl = false;

            // Special case: handle signup forms here:
            // Handle js url request to intercept punch result.
            if (request.Method.Equals("POST") &&
                                    QBOFTUWindowController.IsSignUpActive &&
                                    QBOFTUWindowController.HandleUrlRequest(request.Url, out directOAuthUrl, out processRequestUrl))
            {
                return false;
            }
            else if(frame !=null && frame.Url!=null && frame.Url.Contains(subscriptionURL))
            {
                  //send the message to send sessionId
                 BrowserProcessMessage wcReqMsg = new BrowserProcessMessage();
                  // Unlike HasNextPage, this is sent for every resource load in a frame on the
                  // subscription URL.
                  wcReqMsg.MessageName = "LoadSubscriptionPage";
                  wcReqMsg.MessageData = frame.Url;
                  // The core itself travels as the message payload so the receiver knows which
                  // browser asked.
                  wcReqMsg.Message = _core;
                  messageProvider.Notify(wcReqMsg);
            }
            else if(frame!=null && frame.Url != null)
            {
                if (frame.Url.Contains(formStylesURL) || frame.Url.Contains(customizeTemplateURL) || frame.Url.Contains(QBORecentTxn))
                {
                    if(sendMessageOnlyOnce)
                    {
                        BrowserProcessMessage wcReqMsg = new BrowserProcessMessage();
                        wcReqMsg.MessageName = "HasNextPage";
                        wcReqMsg.MessageData = frame.Url;
                        wcReqMsg.Message = _core;
                        messageProvider.Notify(wcReqMsg);
                        sendMessageOnlyOnce = false;
                    }
                }
            }
            return base.OnBeforeResourceLoad(browser, frame, request);
        }

        protected override bool OnCertificateError(CefBrowser browser, CefErrorCode certError, string requestUrl, CefSslInfo sslInfo, CefAllowCertificateErrorCallback callback)
        {
            // False cancels the request at once; true would leave it waiting on the callback.
            return false;
        }

        // As CEF's handler objects are passed around in unmanaged world they must be held in managed world as long as CEF needs them
        // Keep strong reference to added requestHandlers to avoid their premature destruction by Garbage collector
        private void AddStrongReference(QBCefWebResourceHandler resHandler)
        {
            lock (_reqHandlerlockInstance)
            {
                // The counter only grows under the lock, so each id is unique and the dictionary's
                // Add never hits an existing key.
                resHandlerMaxId = resHandlerMaxId + 1;
                resHandler.resHandlerId = resHandlerMaxId;
                resourceHandlersDictionary.Add(resHandlerMaxId, resHandler);
            }
        }

        internal void ReleaseStrongReference(QBCefWebResourceHandler resHandler)
        {
            lock (_reqHandlerlockInstance)
            {
                // Lookup is a linear search by reference. A handler that was never added or was
                // already removed leaves the dictionary unchanged.
                foreach (KeyValuePair<ulong, QBCefWebResourceHandler> kvp in resourceHandlersDictionary)
                {
                    if (kvp.Value == resHandler)
                    {
                        //release the held strong reference, once the object is disposed
                        resourceHandlersDictionary.Remove(kvp.Key);
                        // Stopping right after Remove is required: moving on to the next item of a
                        // dictionary changed during enumeration would throw.
                        break;
                    }
                }
            }
        }
    }
}

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using global::Intuit.FenriVex.BizLogic.Authentication;
    using global::Intuit.FenriVex.QBOWinClient.Common;
    using global::Intuit.FenriVex.QBOWinClient.Common.Logging;
    using global::Intuit.FenriVex.QBOWinClient.Common.Utility;
    using global::Intuit.FenriVex.QBOWinClient.Features.Analytics;
    using global::Intuit.FenriVex.QBOWinClient.Features.QBNotification;
    using Intuit.FenriVex.QBOWinClient.Common.Constants;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xilium.CefGlue;

    /// <summary>
    /// Wraps one CEF browser: it creates the browser, keeps its handle after creation, injects
    /// session cookies on the first load and closes it.
    /// </summary>
    public class QBCefBrowser
    {
        #region Private member variables
        /// <summary>
        /// The owner browser
        /// </summary>
        public readonly object _owner;

        /// <summary>
        /// The browser settings.
        /// </summary>
        private readonly CefBrowserSettings _settings;

        /// <summary>
        /// Start URL of the browser .e.g. www.google.com
        /// </summary>
        private string _startUrl;

        /// <summary>
        /// The message provider.
        /// </summary>
        private IMessageProvider _messageProvider;

        /// <summary>
        /// true if the browser shows the login page
        /// </summary>
        public bool isLoginBrowser;

        /// <summary>
        /// true until the first browser has been created
        /// </summary>
        private bool firstLoad = true;
        #endregion

        #region CEF Related Declaration and Definitions.
        /// <summary>
        /// The client.
        /// </summary>
        private CefClient _client;

        /// <summary>
        /// The browser.
        /// </summary>
        private CefBrowser _browser;
        #endregion

        /// <summary>
        /// Static, so the nested cookie task can log without a reference to a browser instance.
        /// </summary>
        public static ILogService logService = new FileLogService(typeof(QBCefBrowser));

        #region Public Members
        /// <summary>
        /// Gets or sets a value indicating whether this instance is report.
        /// When set to true, the report related options is rendered in status bar of browser.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is report; otherwise, <c>false</c>.
        /// </value>
        public bool IsReport { get; set; }

        /// <summary>
        /// true if browser is showing form not available page
        /// </summary>
        public bool IgnoreCurrentCache { get; set; }

        public bool CefDownloadFailure { get; set; }

        /// <summary>
        /// true if browser is a popup browser
        /// </summary>
        public bool IsPopup { get; set; }

        /// <summary>
        /// true if browser is trying to show some page
        /// </summary>
        public bool IsTrowserPresent { get; set; }

        /// <summary>
        /// true if the browser has a browsing history
        /// </summary>
        public bool HasBrowsingHistory { get; set; }

        /// <summary>
        /// true if there is a next page to navigate to
        /// </summary>
        public bool HasNextPage { get; set; }

        /// <summary>
        /// true if there is a last page to navigate to
        /// </summary>
        public bool HasLastPage { get; set; }
        #endregion

        #region COOKIE STUFF
        /// <summary>
        /// Gets or sets the cef cookie column.
        /// </summary>
        /// <value>
        /// The cef cookie collection.
        /// </value>
        public ObservableCollection<CefCookie> CefCookieColl { get; set; }
        #endregion

        #region Public Nested Classes
        /// <summary>
        /// Internal helper class to setcookies on a CefThreadId.IO thread
        /// </summary>
        public class ExtendedTaskSetCookie : CefTask
        {
            /// <summary>
            /// The url
            /// </summary>
            /// <ex>www.google.com</ex>
            private string url;

            /// <summary>
            /// The cookie.
            /// </summary>
            private CefCookie cookie;

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="ExtendedTaskSetCookie"/> is success.
            /// </summary>
            /// <value>
            ///   <c>true</c> if success; otherwise, <c>false</c>.
            /// </value>
            public bool Success { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="QBCefBrowser.ExtendedTaskSetCookie" /> class.
            /// </summary>
            /// <param name="url">The URI.</param>
            /// <param name="cookie">The cookie.</param>
            public ExtendedTaskSetCookie(string url, CefCookie cookie)
            {
                // The cookie is copied so the task, which runs later on the IO thread, does not
                // read an object the caller may change meanwhile.
                this.Success = false;
                this.url = url;
                this.cookie = new CefCookie();
                // Name and Value must not be null, or Clone throws here on the calling thread
                // before any task is posted.
                this.cookie.Name = (string)cookie.Name.Clone();
                this.cookie.Value = (string)cookie.Value.Clone();
                this.cookie.HttpOnly = cookie.HttpOnly;
                this.cookie.Secure = cookie.Secure;
                this.cookie.Path = cookie.Path;
                this.cookie.Domain = cookie.Domain;
            }

            /// <summary>
            /// Executes this instance.
            /// </summary>
            protected override void Execute()
            {
                // Runs on the CEF IO thread, where the cookie manager must be used; a failure is
                // logged and is not retried.
                this.Success = CefCookieManager.Global.SetCookie(url, this.cookie);
                if (!this.Success)
                {
                    logService.Error("Execute() :: SetCookies failed for url: " + url);
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Pass first as true only for the browser that must inject session cookies and signal the
        /// renderer when it is created.
        /// </summary>
        public QBCefBrowser(object owner, CefBrowserSettings settings, string startUrl, IMessageProvider msgProvider, bool first = false)
        {
            _owner = owner;

            _settings = settings;
            _startUrl = startUrl;

            _messageProvider = msgProvider;
            firstLoad = first;
            IgnoreCurrentCache = false;
            this.CefDownloadFailure = false;
            this.IsTrowserPresent = false;
            this.HasBrowsingHistory = false;
            this.HasNextPage = false;
            this.HasLastPage = false;
        }
        #endregion

        #region Properties
        private IntPtr _mainwindowhandle = IntPtr.Zero;

        public IntPtr MainWindowHandle
        {
            get
            {
                return _mainwindowhandle;
            }
            set
            {
                this._mainwindowhandle = value;
            }
        }

        public string StartUrl { get { return _startUrl; } set { _startUrl = value; } }

        public CefBrowser CefBrowser
        {
            get
            {
                return _browser;
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// The client is created once and then reused, so a later Create on the same instance keeps
        /// the same handlers.
        /// </summary>
        public void Create(CefWindowInfo windowInfo)
        {
            if (_client == null)
            {
                _client = new QBCefWebClient(this, _messageProvider);
            }
            CefBrowserHost.CreateBrowser(windowInfo, _client, _settings, StartUrl);
        }

        public void Create(CefWindowInfo windowInfo, Uri uri)
        {
            if (_client == null)
            {
                _client = new QBCefWebClient(this, _messageProvider);
            }
            CefBrowserHost.CreateBrowser(windowInfo, _client, _settings, uri);
        }

        public event EventHandler Created;

        /// <summary>
        /// Injects the cookies from View Layer, View is expected to pass the Cookies COlleciton to this method.
        /// Function also ensures that a deep copy of cookie is made and passed down.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="cefCookieColl">The cef cookie coll.</param>
        public static void InjectCookies(string uri, ObservableCollection<CefCookie> cefCookieColl)
        {
            // ToList takes a snapshot, so changes to the observable collection during the loop do
            // not break enumeration.
            foreach (var cookie in cefCookieColl.ToList())
            {
                // Creation and access times are set to now on the caller's objects before each
                // copy is made.
                cookie.Creation = DateTime.Now;
                cookie.LastAccess = DateTime.Now;

                ExtendedTaskSetCookie task = new ExtendedTaskSetCookie(uri, cookie);
                // A post can fail, for example when the CEF runtime is not running; the cookie is
                // then only logged and skipped.
                if (!CefRuntime.PostTask(CefThreadId.IO, task))
                {
                    logService.Error("InjectCookies() :: Error injecting cookie :: " + cookie.Name + " : " + cookie.Value);
                }
            }
        }

        /// <summary>
        /// Called once the native browser exists; the handle is stored before Created fires so
        /// handlers can use CefBrowser.
        /// </summary>
        internal void OnCreated(CefBrowser browser)
        {
            _browser = browser;

            if (firstLoad)
            {
                // Tells the renderer process that this is the main browser before the cookies are
                // queued.
                browser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("main"));

                CefCookieManager manager = CefCookieManager.Global;
                string uri = UserInfo.GetBaseUriWithoutClusterInfo();

                // An empty base URI is only logged; the cookies are still posted with it and
                // SetCookie will then fail on the IO thread.
                if (String.IsNullOrEmpty(uri))
                {
                    logService.Error("QBCefBrowser::OnCreated() :: uri is null or empty");
                }

                if (this.CefCookieColl != null)
                {
                    foreach (var cookie in this.CefCookieColl)
                    {
                        cookie.Creation = DateTime.Now;
                        cookie.LastAccess = DateTime.Now;
                        ExtendedTaskSetCookie task = new ExtendedTaskSetCookie(uri, cookie);
                        CefRuntime.PostTask(CefThreadId.IO, task);
                    }
                }

                // Cleared so a second OnCreated on this instance does not inject the cookies
                // again.
                firstLoad = false;
            }
            else
            {
                if (QBAnalyticsWebTracker.Instance.WebViewHandle == null)
                {
                    // Falls back to the default page name when no analyticsHtml URL is configured.
                    string analyticsUrl = string.IsNullOrEmpty(URLConfig.GetUrl("analyticsHtml")) ? "simbaAnalytics.html" : URLConfig.GetUrl("analyticsHtml");

                    // Only the first browser whose start URL holds the analytics page becomes the
                    // tracker's web view.
                    if (_startUrl.Contains(analyticsUrl))
                    {
                        QBAnalyticsWebTracker.Instance.WebViewHandle = browser;
                    }
                }
            }

            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null call.
            var created = this.Created;
            if (created != null)
            {
                created(this, EventArgs.Empty);
            }
        }

        public void Close()
        {
            // Calling Close again, or before creation, does nothing.
            if (_browser == null)
                return;

            var host = _browser.GetHost();
            // Force close skips the page's unload prompts.
            host.CloseBrowser(true);

            host.Dispose();
            _browser.Dispose();

            // Cleared so later calls to Close and IsPageDirtyCheck return early instead of using a
            // disposed browser.
            _browser = null;
        }

        public void IsPageDirtyCheck()
        {
            if (_browser == null)
                return;

            // The reply to this message is sent asynchronously by the renderer; the method itself
            // returns nothing.
            _browser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("IsWindowDirty"));
        }

        internal void OpenDevTools(CefBrowser browser)
        {
            var host = browser.GetHost();

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsPopup(IntPtr.Zero, "DeveloperTools");
            // The dev tools popup reuses this browser's client and settings, so the same handlers
            // apply to it.
            host.ShowDevTools(windowInfo, this._client, this._settings, default(CefPoint));
        }
        #endregion
    }
}

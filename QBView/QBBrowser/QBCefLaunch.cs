/*
 * Creates and tracks the CEF browsers embedded in WPF windows: one main shell browser, a hidden
 * hydration browser, a signup browser, a login browser, and child-window browsers held in a
 * dictionary that maps each browser to its window. Renderer messages arrive in
 * HandleBrowserProcessMessage, which handles menu, zoom, window-state and navigation commands
 * itself and passes browser-event messages on to HandleBrowserProcessMessageDefault. Rehydrate,
 * SwitchCompany and ShowNetworkIsReConnected run an OAuth2 hydration, convert the returned cookies
 * into the static shared CEF cookie collection and inject them. Outgoing notifications go through
 * _messageProvider, which only Remove checks for null, so it must be assigned before the other
 * paths run. Zoom, full-screen, session, reload and cookie state is static and shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue;
using Intuit.FenriVex.QBOWinClient.QBView.Interfaces;
using Intuit.FenriVex.QBOWinClient.QBView.View;
using Intuit.FenriVex.QBOWinClient.ViewModel;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBView.QBBrowser
{
    /// <summary>
    /// Instance fields track the browsers this launcher created and their host windows, while the
    /// static fields hold zoom, full-screen, session and cookie state that every instance reads and
    /// writes.
    /// </summary>
    public class QBCefLaunch
    {
        #region Private Data Members

        /// <summary>
        /// Pixels removed from the width by ResizeCefWindow and GetRects, and used as the bottom
        /// margin by GetLoginWindowRects.
        /// </summary>
        private const int _margin = 10;
        /// <summary>
        /// Height trim for windows other than the shell window in ResizeCefWindow and GetRects; the
        /// shell window uses _shellHeightTrim instead.
        /// </summary>
        private const int _heightTrim = 35;
        private const int _shellHeightTrim = 110;
        /// <summary>
        /// Exclusive zoom bounds. Zoom moves in 0.5 steps from 0, so the reachable range is -3.5 to
        /// 3.5. For example, at 3.5 the next zoomin computes 4.0, which fails the less-than test,
        /// so the level stays at 3.5.
        /// </summary>
        private const int maxZoomValue = 4;
        private const int minZoomValue = -4;
        private const int _xOffset = -5;   // For offset of right position
        /// <summary>
        /// Standard Win32 ShowWindow command values. The launcher hides a browser's native window
        /// with SW_HIDE while a page prepares and later reveals it with SW_SHOW.
        /// </summary>
        private const int SW_SHOW = 5;
        private const int SW_HIDE = 0;

        //to assign the handle of wpf window [first time]
        private bool flagWPFWindowHandle = true;

        //Set when a post request has been executed, consumed on the next trowser data change
        private bool isPostRequested = false;

        //Y coordinate of the browser inside the main shell window
        private int _yCordinate = 0;
        /// <summary>
        /// ResizeCefWindow uses this position only when its flag argument is true. Both values
        /// start at 0.
        /// </summary>
        private int _X = 0;
        private int _Y = 0;

        /// <summary>
        /// Maps each child or hydration browser to the window that hosts it. Entries are added by
        /// LaunchBrowserForHydrationWindow and LaunchBrowser and removed by Remove. Lookups by
        /// window scan the values with ContainsValue and then with a LINQ First. Adding the same
        /// browser twice throws ArgumentException.
        /// </summary>
        private Dictionary<QBCefBrowser, IWindow> _dictBrowserChildWindow = new Dictionary<QBCefBrowser, IWindow>();
        /// <summary>
        /// Set by LaunchMainShellBrowser. Its IsActive value decides whether refresh, full-screen
        /// and save commands go to the shell browser or to the active child window.
        /// </summary>
        private MainWindow _mainShellWindow;
        private ILogService logService = new FileLogService(typeof(QBCefLaunch));

        /// <summary>
        /// Shared zoom level applied only to the shell browser host. Changed by zoomin, zoomout and
        /// zoomreset.
        /// </summary>
        private static double zoomlevel = 0;
        /// <summary>
        /// Static cookie set built from hydration results. Rehydrate, SwitchCompany and
        /// ShowNetworkIsReConnected replace or clear it. PDF popups receive it, and it is the
        /// source for cookie injection.
        /// </summary>
        private static ObservableCollection<CefCookie> cefCookieColl = new ObservableCollection<CefCookie>();
        /// <summary>
        /// Per-instance cookies converted from the collection passed to LaunchMainShellBrowser.
        /// They are handed to the shell, hydration and child browsers when those are created.
        /// </summary>
        private ObservableCollection<CefCookie> _cefCookieColl;

        /// <summary>
        /// Full-screen toggle state for the shell window. wasMaximized records whether the window
        /// was maximized on entry, so leaving full screen can restore that state.
        /// </summary>
        private static bool toggleFullScreen = false;
        private static bool wasMaximized = false;
        /// <summary>
        /// Last page title seen for the shell or another unregistered browser. Page-ready and
        /// contentTitle messages update it, and GetTitle returns it.
        /// </summary>
        private string currentWindowTitle = string.Empty;
        private string currentURL = string.Empty;
        /// <summary>
        /// Handle of the first window passed to LaunchMainShellBrowser. ResizeBrowser,
        /// ResizeCefWindow and GetRects compare handles with it to apply the _yCordinate offset,
        /// and the Snap methods move this window.
        /// </summary>
        private IntPtr parentWindowHandle;

        /// <summary>
        /// At most one browser is held per role. _shellbrowser is the main navigation target,
        /// _browserRehydration is reloaded after hydration, _browserSignup stops duplicate signup
        /// windows, and _loginBrowserInstance is shown by ShowLoginPage.
        /// </summary>
        private QBCefBrowser _shellbrowser;
        private QBCefBrowser _browserRehydration;
        private QBCefBrowser _browserSignup;
        private QBCefBrowser _loginBrowserInstance;

        #endregion Private Data Members

        #region Static Data Members
        public static IntPtr MainwindowHandle = System.IntPtr.Zero;
        /// <summary>
        /// Static guard set while Rehydrate runs, so repeated session_expired messages do not start
        /// overlapping hydrations.
        /// </summary>
        public static bool sessionExpireFlag = false;
        /// <summary>
        /// Set when Refresh starts a hard reload and cleared when the shell reports page-ready.
        /// While it is set, Refresh does nothing.
        /// </summary>
        private static bool reloadInProgress = false;
        /// <summary>
        /// Resolved from configuration once per process. It is then used as a substring test to
        /// recognise signup URLs.
        /// </summary>
        private static string signupURL = string.Empty;
        #endregion Static Data Members

        #region Public Properties
        /// <summary>
        /// Channel for every outgoing notification (toolbar, messages, menu, window events). The
        /// name is a property despite its underscore.
        /// </summary>
        public IMessageProvider _messageProvider { get; set; }
        #endregion Public Prop


        /// <summary>
        /// The shell browser is created as a child of the window, covering the client area below a
        /// header of the given height. For example, a 1200x800 client area with height 110 gives a
        /// browser at (0,110) sized 1200x690.
        /// </summary>
        public void LaunchMainShellBrowser(Window window, string url, CookieCollection cookieColl, int height, bool relaunch = false)
        {
            // Only one shell browser exists per instance. A later call returns early unless
            // relaunch is set, which replaces the existing browser below.
            if (_shellbrowser != null && !relaunch)
            {
                return;
            }

            try
            {
                // Builds a fresh instance cookie collection from the supplied cookies. The shell
                // browser, and browsers launched later, are given this collection.
                if (cefCookieColl != null)
                {
                    _cefCookieColl = new ObservableCollection<CefCookie>();
                    _cefCookieColl = QBCefUtils.GetCefCookieFromCollection(cookieColl, _cefCookieColl);
                }

                _yCordinate = height;

                // Invoke is synchronous. The interop handle, the MainWindow cast and the
                // assignment of _shellbrowser therefore all finish on the UI thread before this
                // method returns.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var handle = new WindowInteropHelper(window).Handle;
                    // Only the first launch, or the first launch after Remove resets the flag,
                    // records the parent handle. A relaunch into the same window keeps the
                    // original handle.
                    if (flagWPFWindowHandle)
                    {
                        parentWindowHandle = handle;
                    }
                    flagWPFWindowHandle = false;
                    NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);
                    NativeMethods.GetClientRect(handle, ref WPFWindowRec);

                    var wpfWindowWidth = WPFWindowRec.Right - WPFWindowRec.Left;
                    var wpfWindowHeight = WPFWindowRec.Bottom - WPFWindowRec.Top;

                    // Subtracts the header height so the browser fills only the region under it. A
                    // header taller than the client area gives a negative height.
                    wpfWindowHeight = wpfWindowHeight - height;
                    int x = 0;
                    int y = _yCordinate;
                    CefWindowInfo windowInfo = CefWindowInfo.Create();
                    windowInfo.SetAsChild(handle, new CefRectangle { X = x, Y = y, Width = wpfWindowWidth, Height = wpfWindowHeight });

                    QBCefBrowser winBrowser = null;
                    CefBrowserSettings settings = new CefBrowserSettings();
                    winBrowser = new QBCefBrowser(this, settings, url, _messageProvider, true);
                    winBrowser.CefCookieColl = _cefCookieColl;
                    // The Created handler is attached after Create returns. A relaunch gets
                    // RelaunchingWindow, which only applies the hide logic. A first launch gets
                    // ChildWindowCreated, which also handles the report and login flags.
                    winBrowser.Create(windowInfo);

                    // If this is the case where we are relaunching the window
                    if (relaunch && _shellbrowser != null)
                    {
                        winBrowser.Created += RelaunchingWindow;
                    }
                    else
                    {
                        winBrowser.Created += ChildWindowCreated;
                    }

                    // Falls back to the host window's handle when the new browser has no main
                    // window handle of its own.
                    if (winBrowser.MainWindowHandle == System.IntPtr.Zero)
                    {
                        winBrowser.MainWindowHandle = handle;
                    }

                    // Throws InvalidCastException if the window is not a MainWindow. That
                    // exception reaches the catch below.
                    _mainShellWindow = (MainWindow)window;

                    // The old shell browser is stopped and closed only after its replacement has
                    // been created, so a shell browser is always assigned.
                    if (relaunch && _shellbrowser != null)
                    {
                        _shellbrowser.CefBrowser.StopLoad();
                        _shellbrowser.Close();
                    }

                    _shellbrowser = winBrowser;
                    currentURL = url;
                });
            }

            catch (Exception ex)
            {
                // Any failure here is reported through the view exception handler and not
                // rethrown. The caller cannot tell whether the launch succeeded.
                ExceptionHandlerQBView.HandleQBViewException(ex, typeof(QBCefLaunch).Name);
            }

        }

        /// <summary>
        /// The hydration browser is embedded with a 0x0 rectangle, so it loads without being
        /// visible. Rehydrate reloads it, so this method must run before Rehydrate gets as far as
        /// the reload. The window must be a RehydrationWindow, or the cast throws. Registering a
        /// browser twice throws from Dictionary.Add.
        /// </summary>
        public void LaunchBrowserForHydrationWindow(Window window, string url)
        {
            QBCefBrowser hiddenBrowser = null;

            var handle = new WindowInteropHelper(window).Handle;
            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsChild(handle, new CefRectangle { X = 0, Y = 0, Width = 0, Height = 0 });

            CefBrowserSettings settings = new CefBrowserSettings();
            hiddenBrowser = new QBCefBrowser(this, settings, url, _messageProvider);

            hiddenBrowser.CefCookieColl = _cefCookieColl;
            hiddenBrowser.Create(windowInfo);
            _browserRehydration = hiddenBrowser;
            _dictBrowserChildWindow.Add(hiddenBrowser, (RehydrationWindow)window);
        }
        /// <summary>
        /// One-shot flag that LaunchBrowser sets and the next ChildWindowCreated call consumes and
        /// clears. It marks whichever browser finishes creation next as a report browser.
        /// </summary>
        private bool _isDetachedReportWindow = false;
        public void LaunchBrowser(Window window, string url, bool isDetachedReportsWindow)
        {
            if (string.IsNullOrEmpty(signupURL))
            {
                signupURL = URLConfig.GetUrl("signupUrl");
            }

            if (string.IsNullOrEmpty(signupURL))
            {
                //Fallback to signup if the configured URL is not available
                signupURL = "signup";
            }

            // A signup URL opened while a signup browser exists only refocuses that browser. This
            // keeps signup to a single window until Remove clears _browserSignup.
            if (url.Contains(signupURL) && _browserSignup != null)
            {
                _browserSignup.CefBrowser.GetHost().SetFocus(true);
                return;
            }

            QBCefBrowser winBrowser = null;

            var handle = new WindowInteropHelper(window).Handle;

            // The flag is recorded before Create, so that the Created event for this browser sees
            // it.
            _isDetachedReportWindow = isDetachedReportsWindow;

            NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);
            NativeMethods.GetClientRect(handle, ref WPFWindowRec);

            var wpfWindowWidth = WPFWindowRec.Right - WPFWindowRec.Left;
            var wpfWindowHeight = WPFWindowRec.Bottom - WPFWindowRec.Top;
            int x = 0;
            int y = 0;

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            // Child windows have no header offset. The browser covers the whole client area from
            // (0,0).
            windowInfo.SetAsChild(handle, new CefRectangle { X = x, Y = y, Width = wpfWindowWidth, Height = wpfWindowHeight });

            CefBrowserSettings settings = new CefBrowserSettings();
            winBrowser = new QBCefBrowser(this, settings, url, _messageProvider);
            winBrowser.CefCookieColl = _cefCookieColl;
            winBrowser.MainWindowHandle = handle;
            winBrowser.Create(windowInfo);
            winBrowser.Created += this.ChildWindowCreated;
            // The window must be a ChildWindow, or the cast throws. The browser has already been
            // created at that point.
            _dictBrowserChildWindow.Add(winBrowser, (ChildWindow)window);

            // A signup launch records the browser so later signup URLs reuse it, and sends
            // HideLoginWindow.
            if (url.Contains(signupURL))
            {
                _browserSignup = winBrowser;
                BrowserProcessMessage browserProcessMessage = new BrowserProcessMessage(null);
                browserProcessMessage.MessageName = "HideLoginWindow";
                _messageProvider.Notify(browserProcessMessage);
            }
        }

        /// <summary>
        /// Runs when a browser finishes creation. Windows whose start URL is expected to send
        /// page-ready are hidden until embedded-controller-did-initialize or page-ready shows them
        /// again. This avoids showing a half-built page.
        /// </summary>
        internal void ChildWindowCreated(object sender, EventArgs e)
        {
            QBCefBrowser winBrowser = (QBCefBrowser)sender;
            //while loading ampersand Url the browser not opening
            IntPtr handle = winBrowser.CefBrowser.GetHost().GetWindowHandle();
            if (QBOFTUWindowController.CanExpectPageReady(winBrowser.StartUrl))
            {
                NativeMethods.ShowWindow(handle, SW_HIDE);
            }
            // Marks the browser as a report browser and tells its renderer so. AutoRefreshReports
            // later soft-refreshes browsers with IsReport set whenever a post-driven data change
            // occurs.
            if (_isDetachedReportWindow)
            {
                winBrowser.IsReport = true;
                winBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("reportWindow"));
                _isDetachedReportWindow = false;
            }

            if (winBrowser == _loginBrowserInstance)
            {
                winBrowser.isLoginBrowser = true;
            }
        }

        /// <summary>
        /// Moves the login browser's native window to the parent's origin at 1x1 pixels without
        /// activating it. Nothing happens if the browser or its native window does not exist yet.
        /// </summary>
        internal void ResizeLoginBrowser(Window window)
        {
            if (_loginBrowserInstance != null && _loginBrowserInstance.CefBrowser != null)
            {
                IntPtr handle = _loginBrowserInstance.CefBrowser.GetHost().GetWindowHandle();
                var wpfWindowHandle = new WindowInteropHelper(window).Handle;
                int X = 0;
                int Y = 0;
                int NWidth = 1;
                int NHeight = 1;
                if (handle != IntPtr.Zero)
                {
                    NativeMethods.SetWindowPos(handle, IntPtr.Zero, X, Y, NWidth, NHeight, SetWindowPosFlags.NoActivate);
                }
            }
        }

        /// <summary>
        /// Created handler for a relaunched shell browser. It applies the same conditional hide as
        /// ChildWindowCreated, but skips the report and login handling.
        /// </summary>
        internal void RelaunchingWindow(object sender, EventArgs e)
        {
            QBCefBrowser winBrowser = (QBCefBrowser)sender;

            IntPtr handle = winBrowser.CefBrowser.GetHost().GetWindowHandle();
            if (QBOFTUWindowController.CanExpectPageReady(winBrowser.StartUrl))
            {
                NativeMethods.ShowWindow(handle, SW_HIDE);
            }
        }

        /// <summary>
        /// Picks the shell browser or the browser registered for the child window, then fits its
        /// native window to the host's client area. When the window is not the main shell, the cast
        /// to ChildWindow throws for any other window type.
        /// </summary>
        public void ResizeBrowser(Window window, bool isMainShell)
        {
            QBCefBrowser browserToBeResized = null;

            if (isMainShell)
            {
                browserToBeResized = _shellbrowser;
            }
            // If its a child window
            else if (_dictBrowserChildWindow.Count > 0 && _dictBrowserChildWindow.ContainsValue((ChildWindow)window))
            {
                // The first entry whose value is this window supplies the browser. The
                // ContainsValue check above guarantees a match.
                browserToBeResized = (from entry in _dictBrowserChildWindow where entry.Value == window select entry).First().Key;
            }

            if (browserToBeResized != null && browserToBeResized.CefBrowser != null)
            {
                IntPtr browserHandle = browserToBeResized.CefBrowser.GetHost().GetWindowHandle();
                var wpfWindowHandle = new WindowInteropHelper(window).Handle;

                int X = 0;
                int Y = 0;
                NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);
                NativeMethods.GetClientRect(wpfWindowHandle, ref WPFWindowRec);
                int NWidth = getWidth(WPFWindowRec);
                int NHeight = getHeight(WPFWindowRec);
                // Only the shell window keeps its header offset. For example, an 800-pixel client
                // height with _yCordinate 110 gives Y 110 and height 690.
                if (wpfWindowHandle.Equals(parentWindowHandle))
                {
                    Y = _yCordinate;
                    NHeight = NHeight - _yCordinate;
                }

                if (browserHandle != IntPtr.Zero)
                {
                    NativeMethods.SetWindowPos(browserHandle, IntPtr.Zero, X, Y, NWidth, NHeight, SetWindowPosFlags.NoActivate);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the window's dispatcher. The DataContext must be a
        /// ChildWindowViewModel. The first title seen for a window whose URL has
        /// advchildwindow=true is stored globally as the initial title of the advanced window, and
        /// later titles leave it unchanged.
        /// </summary>
        public void ChangeTitleOfWindow(Window wnd, string title)
        {
            logService.Debug("QBCefLaunch::ChangeTitleOfWindow(), title: " + title + "Time: " + DateTime.Now.ToLongTimeString());
            ChildWindowViewModel childViewModel = null;
            wnd.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                childViewModel = (ChildWindowViewModel)wnd.DataContext;
                childViewModel.IsWindowFullyLoaded = true;
                wnd.Title = title;
                if (string.IsNullOrEmpty(QBWindowTitle.Instance.AdvWindowInitialTitle) && childViewModel.CurrentUrl.Contains("advchildwindow=true"))
                {
                    QBWindowTitle.Instance.AdvWindowInitialTitle = title;
                }

            }));
        }

        public void CloseTrowserWindow(Window wnd)
        {
            wnd.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                wnd.Close();
            }));
        }

        /// <summary>
        /// Clears IsDirty before closing, so the close is not stopped by the unsaved-changes state
        /// of the view model.
        /// </summary>
        public void CloseWindow(Window wnd)
        {
            ChildWindowViewModel childViewModel = null;
            wnd.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                   {
                       childViewModel = (ChildWindowViewModel)wnd.DataContext;
                       childViewModel.IsDirty = false;
                       wnd.Close();
                   }));
        }

        /// <summary>
        /// msg.Message must be the requesting QBCefBrowser, and msg.MessageData holds the address
        /// to open. The popup is a top-level window (parent handle zero) that shares the static
        /// cookie set.
        /// </summary>
        public void ShowPDFDialog(BrowserProcessMessage msg)
        {
            ((QBCefBrowser)msg.Message).CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("showSpinner"));
            QBCefBrowser cefPopupBrowser = null;
            CefBrowserSettings settings = new CefBrowserSettings();
            CefWindowInfo info = CefWindowInfo.Create();

            info.SetAsPopup(System.IntPtr.Zero, "FenriVex");

            // Without an address no popup is made; the spinner is hidden either way.
            if (!string.IsNullOrEmpty(msg.MessageData))
            {
                cefPopupBrowser = new QBCefBrowser(this, settings, msg.MessageData, _messageProvider);
                cefPopupBrowser.CefCookieColl = cefCookieColl;
                cefPopupBrowser.IsPopup = true;
                cefPopupBrowser.Create(info);
            }
            ((QBCefBrowser)msg.Message).CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("hideSpinner"));
        }

        /// <summary>
        /// Returns at its first await because it is async void. Callers such as the session_expired
        /// handler cannot wait for it, and every exception is handled inside.
        /// </summary>
        public async void Rehydrate()
        {
            if (sessionExpireFlag)
            {
                return;
            }

            // The flag is cleared when this rehydration ends, whether it succeeded, failed or
            // threw, so a later session_expired message tries again.
            sessionExpireFlag = true;

            try
            {
                CookieCollection cookieColl;
                // Captured before hydration. It is the host used for cookie injection after the
                // hidden browser reloads.
                string hostUrl = UserInfo.GetBaseUriWithoutClusterInfo();
                var listener = new QBAuthListener();
                logService.Info("QBCefLaunch::Rehydrate(), started Time: " + DateTime.Now.ToLongTimeString());

                // Without a base URI and realm, hydration is skipped, but the hidden browser is
                // still reloaded with the existing cookies.
                if (!string.IsNullOrEmpty(UserInfo.GetBaseUri()) && !string.IsNullOrEmpty(UserInfo.GetRealmId()))
                {
                    //PerformHydration throws Exception in case of InvalidRealm.
                    Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, System.Exception> result =
                        await OAuthHandler.PerformOAuth2Hydration(UserInfo.GetRealmId(), listener);

                    // An exception carried in the result is reported, but the flow continues and
                    // checks the version and the status code.
                    if (result.Item4 != null)
                    {
                        ExceptionHandlerViewModel.HandleViewModelException(result.Item4, "QBCefLaunch");
                    }

                    // Returns false only when the server version changed and clearing the cache
                    // failed. That case is logged and does not stop rehydration.
                    if (!HandleQBOVersionChangeIfAny(result.Item3))
                    {
                        logService.Error("QBCefLaunch::Rehydrate(),QBO Version change, Cache clear request failed");
                    }

                    //Hydration failed
                    if (result.Item2 != null && !result.Item2.IsStatusCodeSuccess)
                    {

                        UpdateDBMessage updateDBMessageSignIn = new UpdateDBMessage("DeleteStaySignedInRelatedData");
                        _messageProvider.Notify(updateDBMessageSignIn);
                        QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESEXCLUDINGDB);

                        ShowGeneralMessageOnMainShell msg = new ShowGeneralMessageOnMainShell();
                        msg.isMsgVisible = true;
                        msg.GeneralMessage = OAuthHandler.GetMessagedetailForResponseStatus(result.Item2);
                        _messageProvider.Notify(msg);
                        sessionExpireFlag = false;
                        return;
                    }

                    //Hydration Done
                    cookieColl = result.Item1;

                    // Replaces the shared static cookie set with the new cookies. Browsers created
                    // or injected later use the new values.
                    if (cookieColl != null)
                    {
                        cefCookieColl = QBCefUtils.GetCefCookieFromCollection(cookieColl, cefCookieColl);
                    }
                }

                logService.Debug("QBCefLaunch::Rehydrate(), Perform hydration is called");

                // If the hydration browser was never launched, this throws NullReferenceException.
                // The catch below still clears the guard flag.
                _browserRehydration.CefBrowser.Reload();

                logService.Debug("QBCefLaunch::Rehydrate(), Hidden browser reloaded");

                // Cookies are injected into CEF's cookie store for hostUrl once for each
                // registered child browser, using the same arguments each time.
                foreach (QBCefBrowser b in _dictBrowserChildWindow.Keys)
                {
                    QBCefBrowser.InjectCookies(hostUrl, cefCookieColl);
                    logService.Debug("QBCefLaunch::Rehydrate(), Cookies injected!");
                }

                sessionExpireFlag = false;

            }
            catch (Exception ex)
            {
                // The guard is cleared before the exception is handled, so a later session_expired
                // message can retry.
                sessionExpireFlag = false;
                HandleHydrationException(ex);
            }
        }


        /// <summary>
        /// Returns true when no version was reported or the version is unchanged. On a change it
        /// stores the new version, clears all caches including the database, asks for the version
        /// to be persisted, and returns the result of the cache clear. For example, stored "A" and
        /// reported "B" with a failing clear returns false.
        /// </summary>
        private bool HandleQBOVersionChangeIfAny(string qboVersion)
        {
            bool result = true;
            if (!string.IsNullOrEmpty(qboVersion))
            {

                // This should be the first time qbo version is set.
                // No action is required
                if (!UserInfo.QBOVersion.Equals(qboVersion))
                {
                    // Store the qbo version in the application level UserInfo class 
                    UserInfo.QBOVersion = qboVersion;

                    // This means that the qbo version of server has changed
                    // Clear the cache
                    result = QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB);

                    UpdateDBMessage updateDBMessage = new UpdateDBMessage("QBOVersion");
                    _messageProvider.Notify(updateDBMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// Async void, so it returns at the first await. The realm is set first because hydration
        /// reads it from UserInfo. The shell is hidden and the toolbar disabled until the new
        /// page's page-ready enables them. The failure path returns with both still in that state
        /// and shows a message instead.
        /// </summary>
        public async void SwitchCompany(string baseUrl, string selectedRealm, string switchURL = null)
        {

            try
            {
                _messageProvider.Notify(new ToolbarMessage("disable_toolbar"));
                SetUserInfoForSwitchCompany(selectedRealm);

                IntPtr handle = _shellbrowser.CefBrowser.GetHost().GetWindowHandle();
                //to hide the old window
                NativeMethods.ShowWindow(handle, SW_HIDE);

                //Current base URL as we would need it after hydration is done
                var currentBaseUrlWithOutClusterInfo = UserInfo.GetBaseUriWithoutClusterInfo();
                UserInfo.IsCompanySwitch = true;

                var listener = new QBAuthListener();
                // An empty realm skips hydration entirely. The existing cookies are then injected
                // and the base URI is loaded.
                if (!string.IsNullOrEmpty(selectedRealm))
                {
                    //delete the old cookie
                    cefCookieColl.Clear();

                    // Hides any message left on the shell. The same message object is reused to
                    // show the error if hydration fails.
                    ShowGeneralMessageOnMainShell msg = new ShowGeneralMessageOnMainShell();
                    msg.isMsgVisible = false;
                    msg.GeneralMessage = string.Empty;
                    _messageProvider.Notify(msg);
                    Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, System.Exception> result =
                        await OAuthHandler.PerformOAuth2Hydration(UserInfo.GetRealmId(), listener);

                    //Check for exceptions
                    if (result.Item4 != null)
                    {
                        ExceptionHandlerViewModel.HandleViewModelException(result.Item4, "QBCefLaunch");
                    }

                    if (!HandleQBOVersionChangeIfAny(result.Item3))
                    {
                        logService.Error("QBCefLaunch::SwitchCompany(),QBO Version change, Cache clear request failed");
                    }

                    //Hydration failed        
                    if (result.Item2 != null && !result.Item2.IsStatusCodeSuccess)
                    {
                        UpdateDBMessage updateDBMessage = new UpdateDBMessage("DeleteStaySignedInRelatedData");
                        _messageProvider.Notify(updateDBMessage);
                        QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESEXCLUDINGDB);

                        string descMsg = OAuthHandler.GetMessagedetailForResponseStatus(result.Item2);
                        // A missing status description falls back to the generic unknown-error
                        // resource key.
                        if (string.IsNullOrEmpty(descMsg))
                        {
                            descMsg = "StrErrorUnknownErrorMessage";
                        }

                        msg.isMsgVisible = true;
                        msg.GeneralMessage = descMsg;
                        _messageProvider.Notify(msg);
                        logService.Error("QBCefLaunch::SwitchCompany(),Hydration failed! message:: " + descMsg);
                        return;
                    }
                    else
                    {
                        logService.Debug("QBCefLaunch::SwitchCompany(),Hydration Done successfully");
                        //Hydration success
                        CookieCollection cookieColl = result.Item1;

                        if (cookieColl != null)
                        {
                            cefCookieColl = QBCefUtils.GetCefCookieFromCollection(cookieColl, cefCookieColl);
                        }
                    }
                }

                //Clear the HTTP cache
                QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.CURRENTREALMCOMPLETECACHEEXCLUDINGDB);
                InjectCookiesInAllBrowserWindow(currentBaseUrlWithOutClusterInfo);

                var isCompanyURL = true;
                var URL = URLConfig.GetUrl("home");

                // An explicit switchURL is loaded unchanged and marks the switch as not a
                // company-URL load. Otherwise the new base URI is used, falling back to the URL
                // captured before hydration when it is null.
                if (switchURL != null)
                {
                    isCompanyURL = false;
                    URL = switchURL;
                }
                else
                {
                    URL = UserInfo.GetBaseUri();
                    if (URL == null)
                    {
                        URL = currentBaseUrlWithOutClusterInfo;
                    }
                }

                //Load the new company URL
                _shellbrowser.CefBrowser.GetMainFrame().LoadUrl(URL);
                logService.Debug("QBCefLaunch::SwitchCompany(),Load URL started");

                // The next shell page-ready sees this flag, disables back and forward so that
                // history from the old company cannot be used, and then clears it.
                CurrentCompanyInfo.IsResetNeeded = true;

                // Passes isCompanyURL as updateStaySignedInInfo. Only a load of the company base
                // URI asks for the realm selection to be written to the database.
                SendSwitchCompanyCompleteAdvanceWindowMsg(isCompanyURL);

            }
            catch (Exception ex)
            {
                HandleHydrationException(ex);
                logService.Debug("QBCefLaunch::SwitchCompany(),Exeption in Hydration: " + ex.Message);
            }
        }

        private static void SetUserInfoForSwitchCompany(string selectedRealm)
        {
            UserInfo.SetRealmId(selectedRealm);
        }

        private void InjectCookiesInAllBrowserWindow(string uri)
        {
            QBCefBrowser.InjectCookies(uri, cefCookieColl);
        }

        /// <summary>
        /// Hides the child browser and tells its renderer to route to the last path segment. For
        /// example, ".../app/invoice" sends "invoice". The browser stays hidden until a later
        /// message shows it.
        /// </summary>
        public void HandleRouteAdvanceWindow(string theUrl, ChildWindow childWindow)
        {
            QBCefBrowser cefBrowser = null;
            try
            {
                cefBrowser = GetCefBrowserFromWindow(childWindow);
                if (cefBrowser != null)
                {
                    IntPtr hWndBrowser = cefBrowser.CefBrowser.GetHost().GetWindowHandle();
                    NativeMethods.ShowWindow(hWndBrowser, SW_HIDE);
                    CefProcessMessage routeToPageMsg = CefProcessMessage.Create("route");
                    string url = theUrl.Substring(theUrl.LastIndexOf("/") + 1);
                    routeToPageMsg.Arguments.SetString(0, url);
                    cefBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, routeToPageMsg);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "QBCefLaunch");
            }
        }

        /// <summary>
        /// Returns null when the window has no registered browser, which makes callers skip their
        /// work.
        /// </summary>
        public QBCefBrowser GetCefBrowserFromWindow(ChildWindow childWindow)
        {
            QBCefBrowser cefBrowser = null;
            if (_dictBrowserChildWindow.Count > 0 && _dictBrowserChildWindow.ContainsValue(childWindow))
            {
                cefBrowser = (from entry in _dictBrowserChildWindow where entry.Value == childWindow select entry).First().Key;
            }
            return cefBrowser;
        }

        /// <summary>
        /// Only addresses containing "/app/" are routed inside the running shell page. Everything
        /// else returns false, and NavigateURL then does a full LoadUrl.
        /// </summary>
        public bool OpenPageInShellWindow(string theUrl)
        {
            if (_shellbrowser == null || string.IsNullOrEmpty(theUrl))
            {
                return false;
            }

            if (theUrl.Contains("/app/"))
            {
                CefProcessMessage routeToPageMsg = CefProcessMessage.Create("route");
                routeToPageMsg.Arguments.SetString(0, getURI(theUrl));
                _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, routeToPageMsg);
                return true;
            }

            return false;
        }

        public int getHeight(NativeMethods.RECT WPFWindowRec)
        {
            return WPFWindowRec.Bottom - WPFWindowRec.Top;
        }

        public int getWidth(NativeMethods.RECT WPFWindowRec)
        {
            return WPFWindowRec.Right - WPFWindowRec.Left;
        }

        public int getXCordinate(NativeMethods.RECT WPFWindowRec)
        {
            return WPFWindowRec.Left;
        }

        public int getYCordinate(NativeMethods.RECT WPFWindowRec)
        {
            return WPFWindowRec.Top;
        }

        /// <summary>
        /// GetWindowRect gives the window's outer bounds in screen coordinates, not client
        /// coordinates.
        /// </summary>
        private NativeMethods.RECT getBrowserControlRect(IntPtr hWndHandle)
        {
            NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);
            NativeMethods.GetWindowRect(hWndHandle, ref WPFWindowRec);
            return WPFWindowRec;
        }

        /// <summary>
        /// When the flag is false, the window is trimmed like GetRects: X -5, width minus 10,
        /// height minus 35, or for the shell window Y _yCordinate and height minus 110. When the
        /// flag is true, the full size is placed at (_X, _Y). Unlike ResizeBrowser, this shows the
        /// window as it moves it.
        /// </summary>
        private void ResizeCefWindow(IntPtr handle, int width, int height, bool flagWPFWindowHandle)
        {
            int y = 0;
            int x = 0;
            int window_width = width;
            int window_height = height;
            if (!flagWPFWindowHandle)
            {
                x = _xOffset;
                window_width = width - _margin;
                window_height = height - _heightTrim;
                // Modifying width & heigth of only this window so that it does not show extra white part
                if (handle.Equals(parentWindowHandle))
                {
                    y = _yCordinate;
                    window_height = height - _shellHeightTrim;
                }
            }
            else
            {
                x = _X;
                y = _Y;
            }

            if (handle != IntPtr.Zero)
            {
                NativeMethods.SetWindowPos(handle, IntPtr.Zero, x, y, window_width, window_height, SetWindowPosFlags.ShowWindow);
            }
        }

        /// <summary>
        /// Closes every child browser and then the shell browser. The dictionary entries and
        /// browser fields are left as they are.
        /// </summary>
        public void CleanUp()
        {
            //Close all browser child window
            foreach (QBCefBrowser browser in _dictBrowserChildWindow.Keys)
            {
                if (browser != null)
                {
                    browser.Close();
                }
            }

            //close main shell
            if (_shellbrowser != null)
            {
                _shellbrowser.Close();
            }
        }

        /// <summary>
        /// Closes and unregisters the browser hosted by the window. Closing the signup window also
        /// clears the signup state, so a new signup launch creates a fresh browser.
        /// </summary>
        public void Remove(IWindow window)
        {
            QBCefBrowser browser = null;
            if (_dictBrowserChildWindow.Count > 0 && _dictBrowserChildWindow.ContainsValue(window))
            {
                browser = (from entry in _dictBrowserChildWindow where entry.Value == window select entry).First().Key;
                _dictBrowserChildWindow.Remove(browser);
            }

            if (_browserSignup == browser && _messageProvider != null)
            {
                _browserSignup = null;
                // Resetting this makes the next LaunchMainShellBrowser record the parent window
                // handle again.
                flagWPFWindowHandle = true;
                QBOFTUWindowController.IsSignUpActive = false;
                CloseSignupWindowMessage msg = new CloseSignupWindowMessage();
                msg.Message = "SignupWindowClosed";
                _messageProvider.Notify(msg);
            }

            if (browser != null)
            {
                browser.Close();
                browser = null;
            }
        }

        /// <summary>
        /// A step back always leaves a forward entry, so the forward button is enabled without
        /// asking the browser again.
        /// </summary>
        public virtual void Back()
        {
            if (_shellbrowser == null)
            {
                return;
            }

            if (_shellbrowser.CefBrowser == null)
            {
                return;
            }

            if (_shellbrowser.CefBrowser.CanGoBack)
            {
                _shellbrowser.CefBrowser.GoBack();
                ToolbarMessage msg = new ToolbarMessage("enable_forward");
                _messageProvider.Notify(msg);
            }
        }

        /// <summary>
        /// The mirror of Back: moving forward always leaves a back entry.
        /// </summary>
        public virtual void Forward()
        {
            if (_shellbrowser == null)
            {
                return;
            }

            if (_shellbrowser.CefBrowser == null)
            {
                return;
            }

            if (_shellbrowser.CefBrowser.CanGoForward)
            {
                _shellbrowser.CefBrowser.GoForward();
                ToolbarMessage msg = new ToolbarMessage("enable_back");
                _messageProvider.Notify(msg);
            }
        }

        /// <summary>
        /// To close the expired session popup Window.
        /// The window over which action to be taken is derived from the index of currently active child window
        /// </summary>
        #region ExitFenriVex

        public bool ExitFenriVex()
        {
            // Returns true only when the main shell window is active. Otherwise it focuses the
            // active child's browser, closes that window and returns false. With no active child
            // it closes nothing and returns false.
            if (_mainShellWindow != null && _mainShellWindow.IsActive)
            {
                return true;
            }
            else
            {
                if (_dictBrowserChildWindow != null && _dictBrowserChildWindow.Count > 0)
                {
                    IWindow activeWindow = GetActiveChildWindow();

                    if (activeWindow != null)
                    {
                        // activeWindow comes from the dictionary's values, so First always finds
                        // its browser.
                        QBCefBrowser cefBrowser = _dictBrowserChildWindow.Keys.Where(item => _dictBrowserChildWindow[item] == activeWindow).First();

                        if (cefBrowser != null && cefBrowser.CefBrowser != null && cefBrowser.CefBrowser.GetHost() != null)
                        {
                            cefBrowser.CefBrowser.GetHost().SetFocus(true);
                        }

                        activeWindow.Close();
                    }
                }
            }

            return false;
        }

        #endregion ExitFenriVex

        public bool IsMainShellActive()
        {
            if (_mainShellWindow != null && _mainShellWindow.IsActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Soft refresh goes to the active window's renderer. Shift adds a hard reload of the
        /// shell, with a cache clear that widens with modifiers: Shift clears the current realm's
        /// cache except the database, Shift+Ctrl clears all caches except the database, and
        /// Shift+Ctrl+Alt clears everything including the database. Alt without Ctrl has no effect
        /// on the choice.
        /// </summary>
        public virtual void Refresh(bool shiftKeypressed = false, bool ctrlKeypressed = false, bool altKeypressed = false)
        {
            if (_shellbrowser == null)
            {
                return;
            }

            if (_shellbrowser.CefBrowser == null)
            {
                return;
            }

            if (!reloadInProgress)
            {
                if (_mainShellWindow != null && _mainShellWindow.IsActive)
                {
                    _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("soft_refresh"));
                }
                else if (_dictBrowserChildWindow != null && _dictBrowserChildWindow.Count > 0)
                {
                    IWindow activeWindow = GetActiveChildWindow();

                    if (activeWindow != null)
                    {
                        QBCefBrowser cefBrowser = _dictBrowserChildWindow.Keys.Where(item => _dictBrowserChildWindow[item] == activeWindow).First();

                        if (cefBrowser != null && cefBrowser.CefBrowser != null)
                        {
                            cefBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("soft_refresh"));
                        }
                    }
                }

                //if shift pressed means hard reload the page
                if (shiftKeypressed)
                {
                    QBWebCacheManager.ClearCacheOptions options = QBWebCacheManager.ClearCacheOptions.CURRENTREALMCOMPLETECACHEEXCLUDINGDB;
                    if (ctrlKeypressed)
                    {
                        options = QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESEXCLUDINGDB;
                        if (altKeypressed)
                        {
                            options = QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB;
                        }
                    }
                    // The flag is set before the cache clear and the reload, and is cleared by the
                    // shell's next page-ready. Refresh requests made in between are ignored.
                    reloadInProgress = true;
                    if (!QBWebCacheManager.ClearCacheRequest(options))
                    {
                        logService.Error("QBCefLaunch::Refresh(), Cache clear request failed");
                    }
                    // Reloads the shell's current address through LoadUrl. This happens even when
                    // a child window was the active target of the soft refresh.
                    _shellbrowser.CefBrowser.GetMainFrame().LoadUrl(_shellbrowser.CefBrowser.GetMainFrame().Url);
                }
            }
        }

        private void GetRects(IntPtr handle, out int X, out int Y, ref int width, ref int height)
        {
            X = 0;
            Y = 0;
            int window_width = width;
            int window_height = height;
            // X is shifted left by 5 (_xOffset), the width shrinks by 10 and the height by 35. For
            // example, 1200x800 becomes 1190x765 at X -5.
            X = _xOffset;
            window_width = width - _margin;
            window_height = height - _heightTrim;
            // Modifying width & heigth of only this window so that it does not show extra white part
            if (handle.Equals(parentWindowHandle))
            {
                Y = _yCordinate;
                window_height = height - _shellHeightTrim;
            }
            width = window_width;
            height = window_height;
        }

        /// <summary>
        /// Insets the browser by 5 pixels on each side and places it below the native header. For
        /// example, a width of 1000 with a 60-pixel header gives X 5, Y 60 and width 990.
        /// </summary>
        private void GetLoginWindowRects(IntPtr handle, int nativeHeaderHeight, out int X, out int Y, ref int width, ref int height)
        {
            int rightLeftMargin = 5;

            X = 0;
            Y = 0;
            X = X + rightLeftMargin;
            width = width - (rightLeftMargin + rightLeftMargin);
            Y = Y + nativeHeaderHeight;
            // The height loses the header (which moves the top edge down) plus _margin (10) at
            // the bottom. For example, 800 px with a 60 px header gives 730 px.
            height = height - (nativeHeaderHeight + _margin);

        }

        /// <summary>
        /// Forwards a named global action, with the name as the first argument, to the shell
        /// renderer. Nothing is sent when the shell or its CEF browser is missing.
        /// </summary>
        public void globalAction(string param)
        {
            if (_shellbrowser != null)
            {
                if (_shellbrowser.CefBrowser != null)
                {
                    CefProcessMessage routeToPageMsg = CefProcessMessage.Create("global_action");
                    routeToPageMsg.Arguments.SetString(0, param);
                    _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, routeToPageMsg);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the shell window's outer bounds. If the window already fills the work-area height
        /// at MinWidth, it is treated as snapped: asking for the opposite side centres it, and
        /// asking for the same side does nothing. Any other size snaps to the requested side, with
        /// any side other than "snaptotheleft" meaning right.
        /// </summary>
        private void Snap(string snapTo)
        {
            NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);

            IntPtr wpfWindowHandle = new WindowInteropHelper(_mainShellWindow).Handle;
            NativeMethods.GetWindowRect(wpfWindowHandle, ref WPFWindowRec);

            int wpfWindowHeight = getHeight(WPFWindowRec);
            int wpfWindowWidth = getWidth(WPFWindowRec);

            int x = getXCordinate(WPFWindowRec);

            if (_mainShellWindow != null)
            {
                // The window is restored to Normal first, so that the SetWindowPos sizes that
                // follow apply to a normal window.
                if (_mainShellWindow.WindowState != WindowState.Normal)
                {
                    _mainShellWindow.WindowState = WindowState.Normal;
                }

                if (wpfWindowHeight == (int)SystemParameters.WorkArea.Bottom && wpfWindowWidth == (int)_mainShellWindow.MinWidth)
                {
                    if ((snapTo.Equals("snaptotheleft")) && (x != 0) || (snapTo.Equals("snaptotheright")) && (x == 0))
                    {
                        SnapToCenter();
                    }
                }
                else
                {
                    if (snapTo.Equals("snaptotheleft"))
                    {
                        SnapToLeft();
                    }
                    else
                    {
                        SnapToRight();
                    }
                }
            }
        }

        /// <summary>
        /// Centres the window horizontally and places it a third of its height above the work-area
        /// centre. For example, a 1920x1040 work area with a 1200x800 window gives X 360, Y 253 and
        /// height 400, at MinWidth.
        /// </summary>
        private void SnapToCenter()
        {
            int X = (int)(SystemParameters.WorkArea.Width / 2 - _mainShellWindow.Width / 2);
            int Y = (int)(SystemParameters.WorkArea.Height / 2 - _mainShellWindow.Height / 3);
            int NWidth = (int)_mainShellWindow.MinWidth;
            int NHeight = (int)(_mainShellWindow.Height / 2);
            NativeMethods.SetWindowPos(parentWindowHandle, IntPtr.Zero, X, Y, NWidth, NHeight, SetWindowPosFlags.None);
        }

        private void SnapToLeft()
        {
            int X = 0;
            int Y = 0;
            int NWidth = (int)_mainShellWindow.MinWidth;
            int NHeight = (int)SystemParameters.WorkArea.Bottom;
            NativeMethods.SetWindowPos(parentWindowHandle, IntPtr.Zero, X, Y, NWidth, NHeight, SetWindowPosFlags.None);
        }

        private void SnapToRight()
        {
            // Pins the window to the right edge. For example, a work-area right of 1920 with
            // MinWidth 800 gives X 1120.
            int X = (int)SystemParameters.WorkArea.Right - (int)_mainShellWindow.MinWidth;
            int Y = 0;
            int NWidth = (int)_mainShellWindow.MinWidth;
            int NHeight = (int)SystemParameters.WorkArea.Bottom;
            NativeMethods.SetWindowPos(parentWindowHandle, IntPtr.Zero, X, Y, NWidth, NHeight, SetWindowPosFlags.None);
        }

        /// <summary>
        /// The renderer answers with a contentTitle message, and the default handler stores that as
        /// currentWindowTitle.
        /// </summary>
        private void SendMessageToFindTitle()
        {
            if (_shellbrowser != null)
            {
                if (_shellbrowser.CefBrowser != null)
                {
                    _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("contentTitle"));
                }
            }
        }

        private void UpdateTitle(string title)
        {
            currentWindowTitle = title;
        }

        /// <summary>
        /// Only computes the next level. The zoomout and zoomin cases apply it after checking the
        /// bounds.
        /// </summary>
        private static double SetZoomOutLevel()
        {
            return zoomlevel - 0.5;
        }

        private static double SetZoomInLevel()
        {
            return zoomlevel + 0.5;
        }


        /// <summary>
        /// Returns the first registered ChildWindow that reports IsActive, or null when none is
        /// active.
        /// </summary>
        private IWindow GetActiveChildWindow()
        {
            IWindow activeWindow = null;

            foreach (IWindow child in _dictBrowserChildWindow.Values)
            {
                if (child is ChildWindow && ((ChildWindow)child).IsActive)
                {
                    activeWindow = child;
                    break;
                }
            }

            return activeWindow;
        }

        /// <summary>
        /// Menu, window and navigation commands are handled here. Any name not matched here,
        /// including page and trowser events, goes to HandleBrowserProcessMessageDefault. A null
        /// message is ignored.
        /// </summary>
        internal void HandleBrowserProcessMessage(BrowserProcessMessage msg)
        {
            if (msg != null)
            {
                switch (msg.MessageName)
                {
                    #region menu Message

                    case "QBO_CLIENT_LOGOUT_URL_PATTERN":
                        {
                            // Applies only when the login is not an accountant login. Child
                            // browsers are stopped, not closed, and a message is placed over the
                            // shell.
                            if (!UserInfo.IsAccountantLogin)
                            {
                                if (_shellbrowser != null && _shellbrowser.CefBrowser != null)
                                {
                                    _shellbrowser.CefBrowser.StopLoad();
                                    CloseAllWindowsExceptMainWindow();
                                }

                                //Show a white window to avoid full screen logout message while doing operations like sign-out
                                ShowGeneralMessageOnMainShell showWhitePopup = new ShowGeneralMessageOnMainShell();
                                showWhitePopup.isMsgVisible = true;
                                showWhitePopup.GeneralMessage = "StrSelectAccountantFirmFirstMessage";
                                _messageProvider.Notify(showWhitePopup);
                            }
                        }
                        break;

                    case "ShowLoginPage":
                        {
                            if (_loginBrowserInstance != null && _loginBrowserInstance.CefBrowser != null)
                            {
                                IntPtr handle = _loginBrowserInstance.CefBrowser.GetHost().GetWindowHandle();
                                // The DPI zoom is applied before the window is shown, so the login
                                // page does not appear at the wrong scale.
                                SetZoomLevelForLoginWindow_DPI();
                                NativeMethods.ShowWindow(handle, SW_SHOW);
                            }
                        }
                        break;

                    case "PostRequestExecuted":
                        // Consumed by the next trowser-data-changed message, which then triggers
                        // the dirty check on the shell and the report refresh.
                        isPostRequested = true;
                        break;
                    case "logout":
                        {
                            // The close-main-window request is raised on the UI thread because
                            // renderer messages can arrive on another thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                CloseMainWindowMessage message = new CloseMainWindowMessage();
                                message.MessageData = CloseMainWindowMessage.EventMessage.SignOut;
                                _messageProvider.Notify(message);
                            });
                        }
                        break;
                    case "HasNextPage":
                        {
                            // Only a browser with a trowser showing follows the next page.
                            // HasNextPage then tells trowser-will-hide not to close or reload the
                            // window.
                            if (((QBCefBrowser)msg.Message).IsTrowserPresent)
                            {
                                ((QBCefBrowser)msg.Message).HasNextPage = true;
                                ((QBCefBrowser)msg.Message).CefBrowser.GetMainFrame().LoadUrl(msg.MessageData);
                            }
                        }
                        break;
                    case "LoadSubscriptionPage":
                        {
                            Window wndHandler = null;

                            if (_dictBrowserChildWindow.Count > 0
                                && _dictBrowserChildWindow.ContainsKey((QBCefBrowser)msg.Message))
                            {
                                wndHandler = (Window)_dictBrowserChildWindow[(QBCefBrowser)msg.Message];
                            }

                            // If its the child window and browser is avalable
                            if (msg.Message != null && (QBCefBrowser)msg.Message != _shellbrowser
                                && wndHandler != null && !wndHandler.GetType().Equals(typeof(RehydrationWindow)))
                            {
                                CefProcessMessage msgToMainBrowser = CefProcessMessage.Create("route");
                                if (!string.IsNullOrEmpty(msg.MessageData))
                                {
                                    msgToMainBrowser.Arguments.SetString(0, getURI(msg.MessageData));
                                }
                                else
                                {
                                    string strSubscriptionUrl = URLConfig.GetUrl("SUBSCRIPTION_URL");
                                    if (strSubscriptionUrl == null)
                                    {
                                        strSubscriptionUrl = "/app/subscribe";
                                    }
                                    msgToMainBrowser.Arguments.SetString(0, strSubscriptionUrl);
                                }
                                _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, msgToMainBrowser);
                                QBCefBrowser browser = (QBCefBrowser)msg.Message;
                                // The child's dirty check is switched off so that leaving it for
                                // the subscription page does not prompt about unsaved changes.
                                browser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("disable_dirty_check"));
                            }
                        }
                        break;
                    case "MenuRequestToBrowser":
                        {
                            HandleMenuRequestToBrowser(msg);
                        }
                        break;
                    case "zoomreset":
                        {
                            if (_shellbrowser != null)
                            {
                                if (_shellbrowser.CefBrowser != null)
                                {
                                    CefBrowserHost browserHost = _shellbrowser.CefBrowser.GetHost();
                                    // Reset sets the shared level back to 0 and applies it to the
                                    // shell browser straight away.
                                    zoomlevel = 0;
                                    browserHost.SetZoomLevel(zoomlevel);
                                }
                            }
                        }
                        break;
                    case "zoomin":
                        {
                            if (_shellbrowser != null)
                            {
                                if (_shellbrowser.CefBrowser != null)
                                {
                                    CefBrowserHost browserHost = _shellbrowser.CefBrowser.GetHost();
                                    double zoomleveltoset = SetZoomInLevel();
                                    // For example, from 3.0 the next step computes 3.5, which is
                                    // below 4 and is applied. From 3.5 the step computes 4.0 and
                                    // is refused.
                                    if (zoomleveltoset < maxZoomValue)
                                    {
                                        zoomlevel = zoomleveltoset;
                                        browserHost.SetZoomLevel(zoomlevel);
                                    }
                                }
                            }
                        }
                        break;
                    case "zoomout":
                        {
                            if (_shellbrowser != null)
                            {
                                if (_shellbrowser.CefBrowser != null)
                                {
                                    CefBrowserHost browserHost = _shellbrowser.CefBrowser.GetHost();
                                    double zoomleveltoset = SetZoomOutLevel();
                                    // For example, from -3.5 the step computes -4.0, which is not
                                    // greater than -4, so the level stays at -3.5.
                                    if (zoomleveltoset > minZoomValue)
                                    {
                                        zoomlevel = zoomleveltoset;
                                        browserHost.SetZoomLevel(zoomlevel);
                                    }
                                }
                            }
                        }
                        break;
                    case "clearcache":
                        {
                            // A partial clear is only logged at debug level. The user gets no
                            // message.
                            if (!QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.ALLCACHEFILESINCLUDINGDB))
                            {
                                logService.Debug("Clear cache request couldn't clear complete cache.");
                            }
                        }
                        break;
                    case "enterfullscreenmode":
                        {
                            if (_mainShellWindow != null && _mainShellWindow.IsActive)
                            {
                                // Leaving full screen restores the border and returns to whichever
                                // of maximized or normal was recorded on entry.
                                if (toggleFullScreen)
                                {
                                    toggleFullScreen = false;
                                    _mainShellWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                                    if (wasMaximized == true)
                                    {
                                        _mainShellWindow.WindowState = WindowState.Maximized;
                                    }
                                    else
                                    {
                                        _mainShellWindow.WindowState = WindowState.Normal;
                                    }
                                }
                                else
                                {
                                    // Entering full screen. Whether the window was maximized is
                                    // remembered in wasMaximized so that leaving full screen can
                                    // restore that exact state.
                                    toggleFullScreen = true;
                                    if (_mainShellWindow.WindowState == WindowState.Maximized)
                                    {
                                        wasMaximized = true;
                                    }
                                    else
                                    {
                                        wasMaximized = false;
                                    }
                                    _mainShellWindow.WindowStyle = WindowStyle.None;
                                    // Setting Normal before Maximized makes the state really
                                    // change even when the window was already maximized, so it
                                    // maximizes again under the borderless style.
                                    _mainShellWindow.WindowState = WindowState.Normal;
                                    _mainShellWindow.WindowState = WindowState.Maximized;
                                }
                            }
                            else if (_dictBrowserChildWindow != null && _dictBrowserChildWindow.Count > 0)
                            {
                                IWindow activeWindow = GetActiveChildWindow();

                                // Child windows use their own maximized state as the toggle and do
                                // not use toggleFullScreen. Maximized returns to a bordered normal
                                // window, and any other state becomes borderless and maximized.
                                if (activeWindow != null)
                                {
                                    activeWindow.WindowStyle = WindowStyle.None;
                                    if (activeWindow.WindowState == WindowState.Maximized)
                                    {
                                        activeWindow.WindowState = WindowState.Normal;
                                        activeWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                                    }
                                    else
                                    {
                                        activeWindow.WindowState = WindowState.Maximized;
                                        activeWindow.WindowStyle = WindowStyle.None;
                                    }
                                }
                            }
                        }
                        break;
                    case "performSwitchCompany":
                        {
                            if (_shellbrowser != null)
                            {
                                if (_shellbrowser.CefBrowser != null)
                                {
                                    _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("performVOSwitch"));
                                }
                            }
                        }
                        break;
                    case "switch_company":
                        {
                            // Acts only when the requested realm differs from the current one.
                            // msg.Message must be the QBCefBrowser that sent the request, and its
                            // window is hidden while the switch runs.
                            if (msg.MessageData != null && !UserInfo.GetRealmId().Equals(msg.MessageData))
                            {
                                UserInfo.IsCompanySwitch = true;

                                SetUserInfoForSwitchCompany(msg.MessageData);

                                MenuUpdateMessage menuMsg = new MenuUpdateMessage("CompanySelectionChange", msg.MessageData);
                                _messageProvider.Notify<MenuUpdateMessage>(menuMsg);

                                QBCefBrowser hiddenBrowser = (QBCefBrowser)msg.Message;

                                IntPtr hwnd = hiddenBrowser.CefBrowser.GetHost().GetWindowHandle();
                                //to hide the old hidden browser window
                                NativeMethods.ShowWindow(hwnd, SW_HIDE);

                                //Disable Toolbar
                                ToolbarMessage toolbarMsg = new ToolbarMessage("disable_toolbar");
                                _messageProvider.Notify(toolbarMsg);

                                try
                                {
                                    // PerformHydration is async void and returns at its first
                                    // await. The flag reset and refresh_toolbar below therefore
                                    // run before hydration completes, and only exceptions thrown
                                    // before that await reach this catch.
                                    PerformHydration(msg.MessageData);

                                    UserInfo.IsCompanySwitch = false;
                                    CurrentCompanyInfo.IsResetNeeded = true;
                                    ToolbarMessage toolbarMsgReset = new ToolbarMessage("refresh_toolbar");
                                    _messageProvider.Notify(toolbarMsgReset);
                                }
                                catch (Exception)
                                {
                                    //Hydration failed, but we need to continue with rest of set true.
                                    UserInfo.IsCompanySwitch = false;
                                    CurrentCompanyInfo.IsResetNeeded = true;
                                    ToolbarMessage toolbarMsgReset = new ToolbarMessage("refresh_toolbar");
                                    _messageProvider.Notify(toolbarMsgReset);
                                }
                            }
                        }
                        break;
                    case "minimize":
                        {
                            // Minimize acts as a step down: Normal becomes Minimized and Maximized
                            // becomes Normal. An already minimized window is left alone.
                            if (_mainShellWindow != null)
                            {
                                if (_mainShellWindow.WindowState == WindowState.Normal)
                                {
                                    _mainShellWindow.WindowState = WindowState.Minimized;
                                }
                                else if (_mainShellWindow.WindowState == WindowState.Maximized)
                                {
                                    _mainShellWindow.WindowState = WindowState.Normal;
                                }
                            }
                        }
                        break;
                    case "maximize":
                        {
                            if (_mainShellWindow != null)
                            {
                                _mainShellWindow.WindowState = WindowState.Maximized;
                            }
                        }
                        break;

                    case "snaptotheleft":
                        Snap("snaptotheleft");
                        break;

                    case "snaptotheright":
                        Snap("snaptotheright");
                        break;
                    case "URLs Visited":
                        // Records the visited URL and sends it in a ShowSolidStarMessage.
                        currentURL = msg.MessageData;
                        _messageProvider.Notify(new ShowSolidStarMessage(currentURL));
                        break;
                    #endregion menu Message

                    case "LoadUrl":
                        NavigateURL(msg.MessageData);
                        break;

                    case "canHandleAction":
                        {
                            // Sends msg.Message, as the renderer supplied it, as an UPDATE menu
                            // action.
                            SendTrowserActionMessageForMenuStateChange(msg.Message);
                        }
                        break;
                    default:
                        {
                            HandleBrowserProcessMessageDefault(msg);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// To close all the browsers running.
        /// </summary>
        private void CloseAllWindowsExceptMainWindow()
        {
            if (_dictBrowserChildWindow != null)
            {
                if (_dictBrowserChildWindow.Count > 0)
                {
                    foreach (KeyValuePair<QBCefBrowser, IWindow> child in _dictBrowserChildWindow)
                    {
                        try
                        {
                            // Child browsers only have their loading stopped here. Each entry has
                            // its own try, so one failure does not skip the remaining browsers.
                            if (!child.Key.Equals(_shellbrowser) && child.Key.CefBrowser != null)
                            {
                                child.Key.CefBrowser.StopLoad();
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerQBView.HandleQBViewException(ex, "QBCefLaunch");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Editing commands always go to the shell browser's focused frame, whichever window is
        /// active. An empty command is ignored, and an unknown one is logged.
        /// </summary>
        private void HandleMenuRequestToBrowser(BrowserProcessMessage msg)
        {
            if (_shellbrowser != null && _shellbrowser.CefBrowser != null)
            {
                if (_shellbrowser.CefBrowser.GetFocusedFrame() != null)
                {
                    if (!string.IsNullOrEmpty(msg.MessageData))
                    {
                        switch (msg.MessageData)
                        {
                            case "copy":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Copy();
                                break;

                            case "cut":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Cut();
                                break;

                            case "paste":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Paste();
                                break;

                            case "delete":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Delete();
                                break;

                            case "undo":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Undo();
                                break;

                            case "redo":
                                _shellbrowser.CefBrowser.GetFocusedFrame().Redo();
                                break;

                            case "selectall":
                                _shellbrowser.CefBrowser.GetFocusedFrame().SelectAll();
                                break;

                            default:
                                logService.Error("QbCefLaunch::HandleBrowserProcessMessage(), Unknown Message: " + msg.MessageData);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// msg.Message is cast to the sending browser. window stays null for the shell browser and
        /// for any browser not in the dictionary, and several cases below depend on that. Any
        /// exception is reported and not rethrown.
        /// </summary>
        private void HandleBrowserProcessMessageDefault(BrowserProcessMessage msg)
        {
            QBCefBrowser browser = (QBCefBrowser)msg.Message;

            try
            {
                Window window = null;
                if (_dictBrowserChildWindow.Count > 0 && _dictBrowserChildWindow.ContainsKey(browser))
                {
                    window = (Window)_dictBrowserChildWindow[browser];
                }
                switch (msg.MessageName)
                {
                    #region browser-event Message

                    case "page-ready":
                        {
                            HandlePageReadyMessage(msg, browser, window);
                        }
                        break;
                    case "trowser-data-changed":
                        {
                            // Only data changes that follow a PostRequestExecuted count. A change
                            // in a child asks the shell to run its silent dirty check, and report
                            // windows are soft-refreshed in every case.
                            if (isPostRequested)
                            {
                                isPostRequested = false;
                                if (_shellbrowser != browser)
                                {
                                    CefProcessMessage refreshMessage = CefProcessMessage.Create("IsWindowDirtySilentCheck");
                                    if (_shellbrowser.CefBrowser != null)
                                    {
                                        _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, refreshMessage);
                                    }
                                }

                                AutoRefreshReports();
                            }
                        }
                        break;

                    case "IsWindowDirtySilentCheck":
                        {
                            // The shell's answer to the silent dirty check triggers a soft refresh
                            // of the shell itself.
                            _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("soft_refresh"));
                        }
                        break;

                    case "trowser-will-hide":
                        {
                            browser.IsTrowserPresent = false;
                            // If dont have a next page and dont even have a last page
							// =   Browser completely empty. Close it
                            if (!browser.HasNextPage && !browser.HasLastPage)
                            {
								bool closeWindow = false;
                                if (window != null && !window.GetType().Equals(typeof(RehydrationWindow)))
                                {
                                    ChildWindowViewModel childViewModel = null;
                                    window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
									{
										childViewModel = (ChildWindowViewModel)window.DataContext;
                                        if (childViewModel != null && childViewModel.CurrentUrl != null)
                                        {
                                            childViewModel.IsDirty = false;
											closeWindow = true;
                                        }
									}));
									
									// closeWindow is read after Invoke, which is synchronous, so
									// the value set on the UI thread is already visible here.
									if(closeWindow || childViewModel.IsClosing)
									{
										CloseTrowserWindow(window);
										childViewModel.IsClosing = false;
									}
                                }
                            }
                            else
                            {
                                if(!browser.IsReport && !browser.HasNextPage)
                                {
                                    browser.CefBrowser.Reload();
                                }
                            }

                            browser.HasNextPage = false;
                            browser.HasLastPage = false;
                        }
                        break;

					case "trowser-did-hide":
                        {
                            // When the shell's trowser hides, the shell asks for its content title
                            // and disables the trowser action menu. A child window gets its stored
                            // view-model title again.
                            if (browser == _shellbrowser)
                            {
                                SendMessageToFindTitle();

                                SendTrowserActionMessageForMenuStateChange("DisableTrowserAActionMenu");
                            }
                            else
                            {
                                if (window != null)
                                {
                                    ChildWindowViewModel childViewModel = null;
                                    window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        childViewModel = (ChildWindowViewModel)window.DataContext;
                                        if (childViewModel != null && childViewModel.CurrentUrl != null)
                                        {
                                            ChangeTitleOfWindow(window, childViewModel.Title);
                                        }
                                    }));
                                }
                            }
                        }
                        break;
                    case "contentTitle":
                        {
                            if (browser == _shellbrowser)
                            {
                                UpdateTitle(msg.MessageData);
                            }
                        }
                        break;

                    case "trowser-will-show":
                        {
                            // A trowser being shown marks the child window dirty, so closing the
                            // window goes through the dirty-check messages.
                            browser.IsTrowserPresent = true;

                            if ((window != null) && !window.GetType().Equals(typeof(RehydrationWindow)))
                            {
                                ChildWindowViewModel childViewModel = null;
                                window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    childViewModel = (ChildWindowViewModel)window.DataContext;
                                    if (childViewModel != null)
                                    {
                                        childViewModel.IsDirty = true;
                                    }
                                }));
                            }
                        }
                        break;
                    case "trowser-did-show":
                        {
                            if (browser == _shellbrowser)
                            {
                                // The shell's renderer is asked which actions it can handle. Its
                                // canHandleAction reply updates the menu.
                                _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("canHandleAction"));
                            }
                        }
                        break;

                    case "embedded-controller-did-initialize":
                        {
                            if (browser != null && browser.CefBrowser != null)
                            {
                                if (browser.Equals(_shellbrowser))
                                {
                                    // For the shell, company and user info are sent before the
                                    // message that injects the JS and initializes the locale.
                                    ShellBrowserInit(browser);
                                    browser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("injectJSAndInitializeLocale"));
                                }
                            }
                            else
                            {
                                logService.Error("QBCefLaunch::HandleBrowserProcessMessage(), browser  or cefBrowser is null");
                            }

                            // Windows whose URL has advchildwindow=true, other than customer
                            // pages, stay hidden here and are shown by the page-ready handling. A
                            // missing browser, CEF browser or host also skips the show.
                            if ((IsBrowserCurrentUrlContains(browser, "advchildwindow=true") && !IsBrowserCurrentUrlContains(browser, "/app/customers")) || browser == null || browser.CefBrowser == null || browser.CefBrowser.GetHost() == null)
                            {
                                break;
                            }

                            IntPtr handle = browser.CefBrowser.GetHost().GetWindowHandle();
                            NativeMethods.ShowWindow(handle, SW_SHOW);
                        }
                        break;
                    case "show-pdf-dialog":
                        {
                            ShowPDFDialog(msg);
                        }
                        break;
                    case "session_expired":
                        {
                            // Rehydrate returns straight away if a rehydration is already running,
                            // so repeated expiry messages are absorbed.
                            Rehydrate();
                        }
                        break;

                    case "show-dirty-continued":
                    case "IsWindowDirty":
                        {
                            // No registered window means the message came from the shell, so the
                            // main window's close logic decides what to do.
                            if(window == null)
                            {
                                _messageProvider.Notify(new CloseMainWindowIfRequiredMessage());
                                break;
                            }

                            bool closeWindow = false;
                            if (!window.GetType().Equals(typeof(RehydrationWindow)))
                            {
                                ChildWindowViewModel childViewModel = null;
                                window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    // The dirty reset runs on the UI thread, and its out values
                                    // are available once the synchronous Invoke returns. The
                                    // window closes when the reset says so or a close was already
                                    // pending.
                                    ResetIsDirtyFlag(msg, window, out closeWindow, out childViewModel);
                                }));

                                if(closeWindow || childViewModel.IsClosing)
                                {
                                    CloseWindow(window);
                                    childViewModel.IsClosing = false;
                                }
                            }

                            break;
                        }

                    case "show-dirty-cancelled":
                        {
                            // Cancelling the unsaved-changes prompt resets the main window's close
                            // flags and clears any pending close on the child's view model.
                            _messageProvider.Notify(new ResetCloseMainWindowFlagsMessage());

                            if (window != null && !window.GetType().Equals(typeof(RehydrationWindow)))
                            {
                                ChildWindowViewModel childViewModel = null;
                                window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    childViewModel = (ChildWindowViewModel)window.DataContext;
                                    if (childViewModel != null)
                                    {
                                        childViewModel.IsClosing = false;
                                    }
                                }));
                            }

                            break;
                        }

                    case "PostRequestExecuted":
                        break;

                    case "qbo-mac-route":
                        {
                            // Only the "subscription" route is forwarded, and it is always
                            // forwarded to the shell renderer.
                            if (msg.MessageData != null && msg.MessageData.Equals("subscription"))
                            {
                                _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("subscription"));
                            }
                        }
                        break;

                    #endregion browser-event Message

                    default:
                        {
                            logService.Error("QBCefLaunch::HandleBrowserProcessMessage(), Unknown message received: " + msg.MessageName + "Time: " + DateTime.Now.ToLongTimeString());
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, "QBCefLaunch");
            }
        }
    

        /// <summary>
        /// Handles page-ready for every browser. For the shell it refreshes the toolbar, the star
        /// and the reload state. For child windows it maintains the title, the history flags and
        /// the URLs of advanced windows. It marks the main window as loaded when no registered
        /// window owns the browser.
        /// </summary>
        private void HandlePageReadyMessage(BrowserProcessMessage msg, QBCefBrowser browser, Window window)
        {
            // The ignore-cache request covers a single load, so it is cleared once a page is
            // ready.
            if (browser != null && browser.IgnoreCurrentCache)
            {
                browser.IgnoreCurrentCache = false;
            }

            if (browser == _shellbrowser)
            {
                
                if(browser != null && browser.CefBrowser != null)
                {
                    _messageProvider.Notify(new ShowSolidStarMessage(browser.CefBrowser.GetMainFrame().Url)); 
                    _messageProvider.Notify(new ToolbarMessage("enable_toolbar"));

                    UpdateToolBarControlsState();
                }
                else
                {
                    ExceptionHandlerQBView.HandleQBViewException(new Exception("CefBrowser is null- Page ready"), typeof(QBCefLaunch).Name);
                }
                
                // After a company switch, back and forward are disabled after
                // UpdateToolBarControlsState has run, so these notifications override the states
                // it just sent.
                if (CurrentCompanyInfo.IsResetNeeded)
                {
                    CurrentCompanyInfo.IsResetNeeded = false;
                    _messageProvider.Notify(new ToolbarMessage("disable_back"));
                    _messageProvider.Notify(new ToolbarMessage("disable_forward"));
                }

                reloadInProgress = false;
            }
            // A child's title is taken from the page only on the first ready of an existing page,
            // when the view model has no title and the URL is not an advanced window URL.
            if (!msg.IsNewPage && (window != null) && !window.GetType().Equals(typeof(RehydrationWindow)))
            {
                ChildWindowViewModel childViewModel = null;
                window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    childViewModel = (ChildWindowViewModel)window.DataContext;
                    if (string.IsNullOrEmpty(childViewModel.Title) && (!IsBrowserCurrentUrlContains(browser, "advchildwindow=true")))
                    {
                        childViewModel.Title = msg.MessageData;
                    }
                }));
                
            }

            // Registered child windows get the page title. The shell and unregistered browsers
            // update currentWindowTitle instead, except for the title "Setup".
            if ((window != null) && !window.GetType().Equals(typeof(RehydrationWindow)))
            {
                ChangeTitleOfWindow(window, msg.MessageData);
            }
            else if (!msg.MessageData.Equals("Setup"))
            {
                currentWindowTitle = msg.MessageData;
            }

            // If there does not exist a trowser and this is not the first page
            if (browser.HasBrowsingHistory && !browser.IsTrowserPresent && browser != _shellbrowser)
            {
                browser.HasLastPage = true;
            }

            // Trowser cannot be present in one of these (only one is possible)
            if (!IsBrowserCurrentUrlContains(browser, "advchildwindow=true") && browser != _shellbrowser)
            {
                browser.HasBrowsingHistory = true;
            }
            // A browser still on an advanced window URL reports load completion with its handle.
            // One that started on such a URL but has left it records the new URL in the view model
            // and is shown.
            if (IsBrowserCurrentUrlContains(browser, "advchildwindow=true"))
            {
                AdvanceWindowMessage msgAdvanceWindow = new AdvanceWindowMessage();
                msgAdvanceWindow.isLoadBrowserComplete = true;
                msgAdvanceWindow.Message = browser.MainWindowHandle;
                _messageProvider.Notify(msgAdvanceWindow);
            }
            else if (browser.StartUrl.Contains("advchildwindow=true"))
            {
                if (window != null)
                {
                    window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        ChildWindowViewModel childViewModel = (ChildWindowViewModel)window.DataContext;

                        if(childViewModel.CurrentUrl == null || childViewModel.CurrentUrl.Contains("advchildwindow=true"))
                        {
                            childViewModel.CurrentUrl = GetBrowserCurrentUrl(browser);
                        }
                    }));
                }

                if (browser != null && browser.CefBrowser != null && browser.CefBrowser.GetHost() != null)
                {
                    IntPtr handle = browser.CefBrowser.GetHost().GetWindowHandle();
                    NativeMethods.ShowWindow(handle, SW_SHOW);
                }

            }
            // With no registered window, the browser is treated as the shell's, and the main
            // window is marked fully loaded. _mainShellWindow must already be set.
            if (window == null)
            {
                ViewModelBase viewModel = null;
                _mainShellWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    viewModel = _mainShellWindow.DataContext as ViewModelBase;
                    if (viewModel != null)
                    {
                        viewModel.IsWindowFullyLoaded = true;
                    }
                }));
            }
            logService.Debug("QBCefLaunch::HandleBrowserProcessMessage(), PageReady Message, Time: " + DateTime.Now.ToLongTimeString());
        }

        /// <summary>
        /// Maps the system DPI setting to the zoom value 1.25, 1.5 or 2 for the login browser. At
        /// 100 percent, or any DPI not listed, the zoom is left unchanged.
        /// </summary>
        private void SetZoomLevelForLoginWindow_DPI()
        {
            if (_loginBrowserInstance != null && _loginBrowserInstance.CefBrowser != null)
            {
                var browser = _loginBrowserInstance.CefBrowser;
                CefBrowserHost host = browser.GetHost();
                if (host != null)
                {
                    double zoomLevel = 1;
                    switch (UtilityMethods.GetSystemDPI())
                    {
                        case UtilityMethods.SystemDPI.Percent125:
                            zoomLevel = 1.25;
                            break;
                        case UtilityMethods.SystemDPI.Percent150:
                            zoomLevel = 1.5;
                            break;
                        case UtilityMethods.SystemDPI.Percent200:
                            zoomLevel = 2;
                            break;
                    }
                    if (zoomLevel != 1)
                    {
                        host.SetZoomLevel(zoomLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Expects MessageData shaped "username:NAME|password:PASS". For example,
        /// "username:a|password:b" gives "a" and "b". Any other part count, key or a value
        /// containing ':' leaves that output empty.
        /// </summary>
        private static void SetUserAndPass(BrowserProcessMessage msg, out string UserName, out string Password)
        {
            string strMessage = msg.MessageData;
            UserName = string.Empty;
            Password = string.Empty;
            if (!string.IsNullOrEmpty(strMessage))
            {
                string[] strArgs = strMessage.Split('|');
                if (strArgs.Length == 2)
                {
                    string[] userNameInfo = strArgs[0].Split(':');
                    if (userNameInfo.Length == 2 && userNameInfo[0].Equals("username"))
                    {
                        UserName = userNameInfo[1];
                    }

                    userNameInfo = strArgs[1].Split(':');
                    if (userNameInfo.Length == 2 && userNameInfo[0].Equals("password"))
                    {
                        Password = userNameInfo[1];
                    }
                }
            }
        }

        /// <summary>
        /// Asks the shell renderer to set company and user info. Nothing is sent when the browser
        /// or its CEF browser is null.
        /// </summary>
        private void ShellBrowserInit(QBCefBrowser browser)
        {
            if (browser != null)
            {
                if (browser.CefBrowser != null)
                {
                    // Set User Name and Realm Id
                    browser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, CefProcessMessage.Create("SetCompanyAndUserInfo"));
                }
            }
        }

        /// <summary>
        /// Async void hydration for an in-page company switch. Of the result, only the exception
        /// and the version fields are used. Completion is always reported without updating the
        /// realm selection in the database.
        /// </summary>
        private async void PerformHydration(string realmId)
        {
            var listener = new QBAuthListener();
            Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, System.Exception> result =
                await OAuthHandler.PerformOAuth2Hydration(realmId, listener);

            //Check for exceptions
            if (result.Item4 != null)
            {
                ExceptionHandlerViewModel.HandleViewModelException(result.Item4, typeof(QBCefLaunch).Name);
            }
            if (!HandleQBOVersionChangeIfAny(result.Item3))
            {
                logService.Error("QBCefLaunch::SwitchCompany(),QBO Version change, Cache clear request failed");
            }
            SendSwitchCompanyCompleteAdvanceWindowMsg(false);
        }

        /// <summary>
        /// Returns false when the browser, the CEF browser, the main frame or its URL is missing.
        /// Otherwise it does a case-sensitive substring test on the main frame's URL.
        /// </summary>
        private bool IsBrowserCurrentUrlContains(QBCefBrowser browser, string strSearch)
        {
            // browser could be null in the current flow at times
            // browser.m_browser can be null in the current flow at times

            if (browser == null
                || browser.CefBrowser == null
                || browser.CefBrowser.GetMainFrame() == null
                || (browser.CefBrowser.GetMainFrame().Url) == null)
            {
                return false;
            }
            return (browser.CefBrowser.GetMainFrame().Url.Contains(strSearch));
        }

        /// <summary>
        /// Returns the main frame's URL, or an empty string when any link in that chain is null.
        /// </summary>
        private string GetBrowserCurrentUrl(QBCefBrowser browser)
        {
            // browser could be null in the current flow at times
            // browser.m_browser can be null in the current flow at times
            if(browser == null ||
               browser.CefBrowser == null ||
               browser.CefBrowser.GetMainFrame() == null ||
               (browser.CefBrowser.GetMainFrame().Url) == null)
	        {
                return string.Empty;
	        }
            return browser.CefBrowser.GetMainFrame().Url;
        }

        /// <summary>
        /// Send the msg what to do post successful switch company 
        /// </summary>
        /// <param name="updateStaySignedInInfo">true if StaySignedIn data need to be updated</param>
        private void SendSwitchCompanyCompleteAdvanceWindowMsg (bool updateStaySignedInInfo = true)
        {
            AdvanceWindowMessage msgAdvanceWindow = new AdvanceWindowMessage("switch_company_complete");
            // Passing false sets DontUpdateRealmInfoSelectionInDB. Every call also records a
            // switch-company analytics event.
            if(!updateStaySignedInInfo)
            {
                msgAdvanceWindow.DontUpdateRealmInfoSelectionInDB = true;
            }
            _messageProvider.Notify(msgAdvanceWindow);

            QBAnalyticsWebTracker.Instance.TrackEvent(QBDAnalyticsEvent.CATEGORY_LOGIN, QBDAnalyticsEvent.ACTION_SWITCH_COMPANY);
        }

        /// <summary>
        /// Runs on the UI thread. Non-report windows, and any IsWindowDirty message, ask for a
        /// close. A report window on show-dirty-continued stays open, gets its title back and has
        /// its dirty flag cleared.
        /// </summary>
        private void ResetIsDirtyFlag(BrowserProcessMessage msg, Window window, out bool closeWindow, out ChildWindowViewModel childViewModel)
        {
            childViewModel = (ChildWindowViewModel)window.DataContext;
            if ((childViewModel != null && childViewModel.CurrentUrl != null && !childViewModel.CurrentUrl.Contains("report")) || msg.MessageName.Equals("IsWindowDirty"))
            {
                closeWindow = true;
                return;
            }

            string title = childViewModel.Title;
            ChangeTitleOfWindow(window, title);
            childViewModel.IsDirty = false;
            closeWindow = false;
        }

        private void SendTrowserActionMessageForMenuStateChange(string msg)
        {
            QBOTrowserActionMessage menumsg = new QBOTrowserActionMessage();
            menumsg.Message = msg;
            // Any string other than the two recognised names is sent with the default menuAction.
            if (msg.Equals("EnableTrowserAActionMenu"))
            {
                menumsg.menuAction = QBOTrowserActionMessage.MenuAction.ENABLE;
            }
            else if (msg.Equals("DisableTrowserAActionMenu"))
            {
                menumsg.menuAction = QBOTrowserActionMessage.MenuAction.DISABLE;
            }
            _messageProvider.Notify(menumsg);
        }

        /// <summary>
        /// Forwards the object the renderer supplied as an UPDATE action for the trowser menu.
        /// </summary>
        private void SendTrowserActionMessageForMenuStateChange(object obj)
        {
            QBOTrowserActionMessage menumsg = new QBOTrowserActionMessage();
            menumsg.Message = obj;
            menumsg.menuAction = QBOTrowserActionMessage.MenuAction.UPDATE;
            _messageProvider.Notify(menumsg);
        }

        /// <summary>
        /// This method being used to update the backward/ forward enable and disable on QB cefbrowser
        /// </summary> 
        private void UpdateToolBarControlsState()
        {
            // Sends back, forward and refresh states in that order. The caller must make sure the
            // shell's CEF browser exists.
            ToolbarMessage toolMsg = new ToolbarMessage();

            if (_shellbrowser.CefBrowser.CanGoBack)
            {
                toolMsg.Message = "enable_back";
            }
            else
            {
                toolMsg.Message = "disable_back";
            }

            _messageProvider.Notify(toolMsg);

            ToolbarMessage toolMsgForward = new ToolbarMessage();

            if (_shellbrowser.CefBrowser.CanGoForward)
            {
                toolMsgForward.Message = "enable_forward";
            }
            else
            {
                toolMsgForward.Message = "disable_forward";
            }

            _messageProvider.Notify(toolMsgForward);

            ToolbarMessage refreshMessage = new ToolbarMessage();
            refreshMessage.Message = "enable_refresh";
            _messageProvider.Notify(refreshMessage);

        }

        public void AutoRefreshReports()
        {
            try
            {
                // is a child window exists and reports window exists
                if (_dictBrowserChildWindow != null && _dictBrowserChildWindow.Count > 0)
                {

                    // Only browsers marked IsReport by ChildWindowCreated are soft-refreshed. A
                    // failure for one browser is caught once for the whole loop.
                    foreach (KeyValuePair<QBCefBrowser, IWindow> browserHandler in _dictBrowserChildWindow)
                    {
                        if (browserHandler.Key.IsReport)
                        {
                            CefProcessMessage refreshMessage = CefProcessMessage.Create("soft_refresh");
                            browserHandler.Key.CefBrowser.SendProcessMessage(CefProcessId.Renderer, refreshMessage);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBView.HandleQBViewException(ex, typeof(QBCefLaunch).Name);
            }
        }

        /// <summary>
        /// Asks the browser registered for the window to run its page dirty check. An unregistered
        /// window is ignored.
        /// </summary>
        public void IsPageDirty(ChildWindow window)
        {
            if (_dictBrowserChildWindow.Count > 0 && _dictBrowserChildWindow.ContainsValue(window))
            {
                QBCefBrowser browser = (from entry in _dictBrowserChildWindow where entry.Value == window select entry).First().Key;
                browser.IsPageDirtyCheck();
            }
        }

        internal void HandleGlobalActionMessage(GlobalActionMessage msg)
        {
            if (msg != null)
            {
                try
                {
                    // Maps feedback and help to the global action names the renderer expects.
                    // Other values are logged as warnings.
                    switch (msg.Message.ToString())
                    {
                        case "feedback": globalAction("qbo_global_feedback"); break;
                        case "help": globalAction("qbo_global_help"); break;
                        default: logService.Warn("QBCefLaunch::HandleGlobalActionMessage(), Unknown message received: " + msg.Message + "Time: " + DateTime.Now.ToLongTimeString()); break;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandlerQBView.HandleQBViewException(ex, typeof(QBCefLaunch).Name);
                }
            }
        }

        internal void HandleLightBoxMessage(ShowLightBoxMessage msg)
        {
            if (msg == null || msg.Message == null)
            {
                return;
            }
            // Only the three create actions are forwarded, each under the same name. Any other
            // value is ignored.
            switch (msg.Message.ToString())
            {
                case "qbo_create_customer": ShowLightBoxMessage("qbo_create_customer"); break;
                case "qbo_create_vendor": ShowLightBoxMessage("qbo_create_vendor"); break;
                case "qbo_create_employee": ShowLightBoxMessage("qbo_create_employee"); break;
            }
        }

        private void ShowLightBoxMessage(string param)
        {
            if (_shellbrowser != null)
            {
                if (_shellbrowser.CefBrowser != null)
                {
                    CefProcessMessage lightBoxMsg = CefProcessMessage.Create("show_lightbox");
                    lightBoxMsg.Arguments.SetString(0, param);
                    _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, lightBoxMsg);
                    return;
                }
            }
        }

        public void HandleQBOTrowseActionMessages(QBOTrowserActionMessage msg)
        {
            if (msg == null || msg.Message == null)
            {
                return;
            }

            string param = string.Empty;

            // Known save and print actions are passed through unchanged. An unrecognised action
            // leaves param empty, and the empty string is still sent.
            switch (msg.Message.ToString())
            {
                case "qbo_print":
                    {
                        param = "qbo_print";
                        break;
                    }
                case "qbo_save_new":
                    {
                        param = "qbo_save_new";
                        break;
                    }
                case "qbo_save_close":
                    {
                        param = "qbo_save_close";
                        break;
                    }
                case "qbo_save_send":
                    {
                        param = "qbo_save_send";
                        break;
                    }
            }

            if (_shellbrowser != null)
            {
                if (_shellbrowser.CefBrowser != null)
                {
                    // Goes to the shell when the main window is active, and otherwise to the
                    // browser of the active child window. With neither active, nothing is sent.
                    if (_mainShellWindow != null && _mainShellWindow.IsActive)
                    {
                        CefProcessMessage trowserActionObject = CefProcessMessage.Create("qbo_trowser_action_save");
                        trowserActionObject.Arguments.SetString(0, param);

                        _shellbrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, trowserActionObject);
                        return;
                    }
                    else
                    {
                        IWindow activeWindow = GetActiveChildWindow();

                        if (activeWindow != null)
                        {
                            QBCefBrowser cefBrowser = _dictBrowserChildWindow.Keys.Where(item => _dictBrowserChildWindow[item] == activeWindow).First();

                            if (cefBrowser != null && cefBrowser.CefBrowser != null)
                            {
                                CefProcessMessage trowserActionObject = CefProcessMessage.Create("qbo_trowser_action_save");
                                trowserActionObject.Arguments.SetString(0, param);
                                cefBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, trowserActionObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the toolbar and hides the shell's native window. The next shell page-ready
        /// enables the toolbar again.
        /// </summary>
        public void HideBrowser()
        {
            if (_shellbrowser != null && _shellbrowser.CefBrowser != null)
            {
                _messageProvider.Notify(new ToolbarMessage("disable_toolbar"));
                IntPtr handle = _shellbrowser.CefBrowser.GetHost().GetWindowHandle();
                NativeMethods.ShowWindow(handle, SW_HIDE);
            }
        }

        /// <summary>
        /// Async void. The current URL is captured before hydration, and the base URI is used when
        /// it is empty. Cookies are replaced and injected for that URL only when hydration returned
        /// some, and the shell then reloads, or loads the URL if it had none.
        /// </summary>
        public async void ShowNetworkIsReConnected()
        {
            if (_shellbrowser != null && _shellbrowser.CefBrowser != null)
            {
                IntPtr handle = _shellbrowser.CefBrowser.GetHost().GetWindowHandle();
                string url = _shellbrowser.CefBrowser.GetMainFrame().Url;

                var listener = new QBAuthListener();
                CookieCollection cookieColl = null;

                try
                {
                    //in case of network is disconnected and getting re-connected device needs update
                    //However, retries within the browser could have already performed this. If so, the second hydration won't happen
                    logService.Debug("QBCefLaunch::ShowNetworkIsReConnected(), before performing hydration ");
                    Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, System.Exception> result =
                        await OAuthHandler.PerformOAuth2Hydration(UserInfo.GetRealmId(), listener);

                    cookieColl = result.Item1;
                    if (result.Item4 != null)
                    {
                        ExceptionHandlerViewModel.HandleViewModelException(result.Item4, typeof(QBCefLaunch).Name);
                    }
                    // The hydration-ongoing message is cleared only when hydration returns
                    // normally. An exception goes to HandleHydrationException instead.
                    _messageProvider.Notify(new HydrationOngoingMessage(false));
                }
                catch (Exception ex)
                {
                    HandleHydrationException(ex);
                }

                if (cookieColl != null)
                {
                    cefCookieColl.Clear();
                    cefCookieColl = QBCefUtils.GetCefCookieFromCollection(cookieColl, cefCookieColl);

                    //getting uri from current url,because browser will get navigate to current URL
                    if (string.IsNullOrEmpty(url))
                    {
                        url = UserInfo.GetBaseUri();
                    }

                    if (!string.IsNullOrEmpty(url))
                    {
                        QBCefBrowser.InjectCookies(url, cefCookieColl);
                    }
                    else
                    {
                        this.logService.Error("QBCefLaunch::ShowNetworkIsReConnected, Uri is null");
                    }

                    if (!string.IsNullOrEmpty(_shellbrowser.CefBrowser.GetMainFrame().Url))
                    {
                        _shellbrowser.CefBrowser.Reload();
                    }
                    else
                    {
                        _shellbrowser.CefBrowser.GetMainFrame().LoadUrl(url);
                    }
                }
            }
        }
        /// <summary>
        /// Sizes the login browser from the window's outer bounds. A window taller than the login
        /// height scales the header by the same ratio. For example, 900 over 600 is 1.5, so a
        /// 40-pixel header becomes 60, and GetLoginWindowRects gives Y 60 and height 830.
        /// </summary>
        public void LaunchBrowserInLoginWindowWithUri(Window window, Uri uri, int nativeHeaderHeight, int loginWindowHeight, int loginWindowWidth)
        {
            QBCefBrowser winBrowser = null;

            var handle = new WindowInteropHelper(window).Handle;

            _isDetachedReportWindow = false;

            NativeMethods.RECT WPFWindowRec = default(NativeMethods.RECT);
            NativeMethods.GetWindowRect(handle, ref WPFWindowRec);


            var wpfWindowWidth = WPFWindowRec.Right - WPFWindowRec.Left;
            var wpfWindowHeight = WPFWindowRec.Bottom - WPFWindowRec.Top;

            //If the wpfwindowheight is in % of screen height, and the authcontainerheight is small, make the native header bigger accordingly,
            //so that clickable area is in the same screen area
            if (wpfWindowHeight > loginWindowHeight)
            {
                double percentDifference = wpfWindowHeight / (double)loginWindowHeight;
                nativeHeaderHeight = (int)Math.Ceiling(nativeHeaderHeight * percentDifference);
            }

            int X = 0;
            int Y = 0;

            GetLoginWindowRects(handle, nativeHeaderHeight, out X, out Y, ref wpfWindowWidth, ref wpfWindowHeight);

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsChild(handle, new CefRectangle { X = X, Y = Y, Width = wpfWindowWidth, Height = wpfWindowHeight });

            CefBrowserSettings settings = new CefBrowserSettings();
            winBrowser = new QBCefBrowser(this, settings, uri.AbsoluteUri, _messageProvider, false);
            // The login browser is created from the Uri itself and gets no cookie collection. It
            // is stored so ShowLoginPage and ResizeLoginBrowser can find it.
            winBrowser.Create(windowInfo, uri);
            winBrowser.Created += this.ChildWindowCreated;
            _loginBrowserInstance = winBrowser;

        }
        /// <summary>
        /// Returns an empty string until the shell browser and its CEF browser exist.
        /// </summary>
        public string GetURL()
        {
            if (_shellbrowser == null || _shellbrowser.CefBrowser == null)
            {
                return string.Empty;
            }
            return _shellbrowser.CefBrowser.GetMainFrame().Url;
        }

        public string GetTitle()
        {
            return currentWindowTitle;
        }

        /// <summary>
        /// Routes "/app/" addresses inside the running shell page and does a full LoadUrl for
        /// everything else. Nothing happens without a shell or an address.
        /// </summary>
        public void NavigateURL(string url)
        {
            if (_shellbrowser == null || string.IsNullOrEmpty(url))
            {
                return;
            }

            if (OpenPageInShellWindow(url) == false)
            {
                _shellbrowser.CefBrowser.GetMainFrame().LoadUrl(url);
            }
        }

        public string getURI(string url)
        {
            return url.Substring(url.LastIndexOf("/app/") + "/app/".Length);
        }

        /// <summary>
        /// The shared handler classifies the exception. Only connectivity and unknown errors hide
        /// the shell and show a message, and every other action gets nothing beyond that handler.
        /// </summary>
        public void HandleHydrationException(Exception ex)
        {
            ExceptionDataConstants.ExceptionDetails exceptionType = default(ExceptionDataConstants.ExceptionDetails);
            ExceptionHandlerBase.HandleException(ex, "QBCefLaunch", ExceptionDataConstants.ExceptionReportingModule.HydrationWindow, out exceptionType);
            switch (exceptionType.action)
            {
                case ExceptionDataConstants.ExceptionAction.CONNECTIVITYISSUE:
                    {
                        HideBrowser();
                        ShowGeneralMessageOnMainShell msg = new ShowGeneralMessageOnMainShell();
                        msg.isMsgVisible = true;
                        msg.GeneralMessage = "StrErrorNetworkNotConnectedMessage";
                        _messageProvider.Notify(msg);
                    }
                    break;

                case ExceptionDataConstants.ExceptionAction.UNKNOWNERROR:
                    HideBrowser();
                    ShowGeneralMessageOnMainShell msgUnknown = new ShowGeneralMessageOnMainShell();
                    msgUnknown.isMsgVisible = true;
                    msgUnknown.GeneralMessage = "StrErrorUnknownErrorMessage";
                    _messageProvider.Notify(msgUnknown);
                    break;
            }
        }

        /// <summary>
        /// Runs the dirty check on the shell browser. Nothing happens before the shell is launched.
        /// </summary>
        public void IsPageDirty()
        {
            if(_shellbrowser == null)
            {
                return;
            }

            _shellbrowser.IsPageDirtyCheck();
        }
    }
}

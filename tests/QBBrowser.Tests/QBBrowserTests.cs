/*
 * Drives the client's browser-side handlers directly with hand-made renderer messages, requests,
 * popups and key events, then checks what reaches the app message provider and the recording
 * browser. App.Start sets up the shared static configuration, cache settings, encryption key and a
 * signed-in user for realm 4620 once per process. Each test's constructor calls it, builds a
 * QBCefBrowser on the homepage and points the recording frame at the invoices page. Receive feeds
 * one renderer message to a web client, and Sent reads the recorded app messages by position, so
 * every assertion depends on the order in which messages were received. Fetch walks one resource
 * request through its handler: ProcessRequest, the serving step, headers, then the body in small
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.BizLogic.Security;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue;
using Intuit.Spc.Authorization;
using Xilium.CefGlue;
using Xunit;

namespace QBOWinClient.Tests
{
    /// <summary>
    /// Sets up the shared state as the program does: start (Bootstrapper), the per-install key
    /// (WindowManager), then sign-in and the hydration of company 4620 (OAuthHandler).
    /// </summary>
    static class App
    {
        /// <summary>
        /// Base host for every test URL; its name is the value of the cache domain entry added in
        /// Start, which is what makes the script requests in the cache tests count as cacheable.
        /// </summary>
        public const string Base = "https://app.example";
        /// <summary>
        /// The one provider given to the configuration, cache manager and sign-up controller; the
        /// cache test hands it to its request handler instead of the per-test recording provider.
        /// </summary>
        public static MessageProvider Messages;
        private static bool started;

        public static void Start()
        {
            // xunit builds a new test class instance for every test and each constructor calls
            // Start, so this guard keeps the static setup to a single run.
            if (started)
            {
                return;
            }
            // Set before any setup step, so an exception partway through still leaves Start marked
            // as done and later tests do not retry it.
            started = true;

            // %APPDATA%, where the log and the web cache go, is a temp folder: Mono takes it from
            // XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestUtil.NewTempDir());

            // What config.json would bring; that file is hidden under the product's key and is not
            // written here.
            Cef.SetStatic(typeof(QBOConfigurationManager), "IsWebViewCacheEnabled", true);
            Cef.SetStatic(typeof(QBWebCacheManager), "IsWebViewCacheEnabled", true);
            // Each entry adds one pattern: app.example as a cache domain and .js as a cacheable UI
            // file; the script URLs in the sign-up and cache tests match both.
            Cef.StaticDictionary(typeof(QBWebCacheManager), "qboCacheDomains")["app"] = "app.example";
            Cef.StaticDictionary(typeof(QBWebCacheManager), "qboUICachePatterns")["js"] = ".js";
            // The OnBeforeBrowse test matches these: nativeapp/external links go to the system
            // browser, and oauth.example/nativeredirect completes the sign-in.
            Cef.StaticDictionary(typeof(QBOFTUWindowController), "QBOSignupLaunchExternalUrlPatterns")["external"] = "nativeapp/external";
            Cef.StaticDictionary(typeof(QBOFTUWindowController), "QBOOauthUrlPatterns")["redirect"] = "oauth.example/nativeredirect";

            // The patterns above are set before these Initialize calls, and the configuration is
            // initialized before the cache manager and the sign-up controller, which all take the
            // same provider.
            Messages = new MessageProvider();
            QBOConfigurationManager.InitializeConfigProperties(Messages);
            QBWebCacheManager.Initialize(Messages);
            QBOFTUWindowController.Initialize(Messages, "QA");

            // Brings the per-install key into being before any cache write, so the cache test's
            // encrypted file uses it.
            EncryptionHelpers.GetEncryptedKey();

            UserInfo.SetUserName("user@example.com");
            UserInfo.SetRealmId("4620");
            // SetBaseUri is not public, so it is looked up among the static non-public methods; if
            // it were renamed, GetMethod would return null and the Invoke call would throw a
            // NullReferenceException.
            typeof(UserInfo).GetMethod("SetBaseUri", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "https://c25.app.example/" });
            ((IAuthListener)new QBAuthListener()).SetAuthIDandRealmID("auth1", "4620", "user@example.com");
        }
    }

    /// <summary>
    /// Each test gets a fresh recording provider, a recording browser and a QBCefBrowser, but
    /// shares every static set by App.Start and by earlier tests, such as UserInfo,
    /// CurrentCompanyInfo and URLConfig entries.
    /// </summary>
    public class QBBrowserTests
    {
        /// <summary>
        /// Keeps every app message the handlers send, in arrival order, for Sent to index.
        /// </summary>
        private readonly RecordingMessageProvider app = new RecordingMessageProvider();
        /// <summary>
        /// Given as the sender of every renderer message and navigation; its Sent list collects the
        /// process messages the code sends back to the page.
        /// </summary>
        private readonly RecordingBrowser browser = new RecordingBrowser();
        private readonly QBCefBrowser core;

        public QBBrowserTests()
        {
            App.Start();
            core = new QBCefBrowser(null, new CefBrowserSettings(), App.Base + "/app/homepage", app);
            // The frame's Url is whatever LoadUrl last received, so a handler that reads the
            // current page sees the invoices URL, not the homepage given to the core.
            browser.GetMainFrame().LoadUrl(App.Base + "/app/invoices");
        }

        private void Receive(CefClient client, string name, params object[] args)
        {
            // Packs name and args into a process message and delivers it as if the renderer sent
            // it from the recording browser.
            Cef.Call(client, "OnProcessMessageReceived", browser, CefProcessId.Renderer, Cef.Message(name, args));
        }

        private T Sent<T>(int index)
        {
            // Fails the test when the message at that position is of another type; otherwise
            // returns it cast to T.
            return Assert.IsType<T>(app.Sent[index]);
        }

        // Pages to the app: each named renderer message becomes the app message of its row.
        [Fact]
        public void NamedRendererMessages_BecomeTheirAppMessages()
        {
            var client = new QBCefWebClient(core, app);

            Receive(client, "window_create", "/app/invoice?txnId=5");
            Receive(client, "IsWindowDirty");
            Receive(client, "contentTitle", "Invoice 5");
            // The realm id is taken from the companyId query value, 9131, while the whole href,
            // extra x=1 included, is kept as the switch URL.
            Receive(client, "switchVOContext", "{\"href\":\"" + App.Base + "/app/switchCompany?companyId=9131&x=1\"}");
            // The four flags are checked by key below, not by position: print and save-new come
            // out true, save-close and save-send false.
            Receive(client, "canHandleAction", true, false, true, false);
            Receive(client, "sc_call", "track('x')", "close_webview_msg");
            // rememberMe adds no app message, so seven received messages give six sent ones; it
            // only sets the stay-signed-in flag checked at the end.
            Receive(client, "rememberMe", true);

            Assert.Equal(App.Base + "/app/invoice?txnId=5", Sent<ShowChildWindowMessage>(0).Message);
            Assert.True(Sent<ShowChildWindowMessage>(0).isIntuitNativeCall);
            Assert.Equal("IsWindowDirty", Sent<BrowserProcessMessage>(1).MessageName);
            // The IsWindowDirty message carries the browser core itself as its payload.
            Assert.Same(core, Sent<BrowserProcessMessage>(1).Message);
            Assert.Equal("Invoice 5", Sent<BrowserProcessMessage>(2).MessageData);
            Assert.Equal("9131", Sent<SwitchCompanyMessage>(3).RealmId);
            Assert.Equal(App.Base + "/app/switchCompany?companyId=9131&x=1", Sent<SwitchCompanyMessage>(3).SwitchURL);
            var actions = (Dictionary<string, bool>)Sent<BrowserProcessMessage>(4).Message;
            Assert.True(actions["trowserPrint:"] && actions["trowserSaveNew:"] && !actions["trowserSaveClose:"] && !actions["trowserSaveSend:"]);
            Sent<CloseWebViewMessage>(5);
            Assert.Equal(6, app.Sent.Count);
            Assert.True(UserInfo.IsStaySignedInRequested);
        }

        // updatecompanyinfo fills the company and user info; an accountant company is sent to its
        // client list once.
        [Fact]
        public void UpdateCompanyInfo_FillsCompanyAndUser_AndRoutesAnAccountantToClientsOnce()
        {
            var client = new QBCefWebClient(core, app);
            var company = CefDictionaryValue.Create();
            company.SetBool("isPlusSku", true);
            company.SetString("name", "Plus");
            company.SetInt("id", 7);
            company.SetBool("IsAccountant", true);
            var user = CefDictionaryValue.Create();
            user.SetString("authId", "auth1");
            user.SetBool("isAdmin", true);
            user.SetString("roleType", "COMPANY_ADMIN");

            // Sent twice: the app gets an updatecompanyinfo message each time (index 1 is the
            // second), but the route to the client list must go out only once.
            Receive(client, "updatecompanyinfo", company, user);
            Receive(client, "updatecompanyinfo", company, user);

            Assert.True(CurrentCompanyInfo.IsPlusSku);
            Assert.Equal("Plus", CurrentCompanyInfo.SkuName);
            Assert.Equal(7, CurrentCompanyInfo.SkuId);
            Assert.Equal("auth1", CurrentUserInfo.AuthId);
            Assert.True(CurrentUserInfo.IsAdmin);
            Assert.Equal("COMPANY_ADMIN", CurrentUserInfo.RoleType);
            // Assert.Single fails if the accountant route was sent on both calls.
            CefProcessMessage route = Assert.Single(browser.Sent);
            Assert.Equal("route", route.Name);
            Assert.Equal("/app/clients", route.Arguments.GetString(0));
            Assert.Equal(2, app.Sent.Count);
            Assert.Equal("updatecompanyinfo", Sent<BrowserProcessMessage>(1).MessageName);
        }

        // The JSON bridge: a "message" kind goes to the app by name, a "path" kind opens a child
        // window on the app page.
        [Fact]
        public void JsonBridgeMessages_ReachTheApp()
        {
            var client = new QBCefWebClient(core, app);

            Receive(client, "{\"message\":\"page-ready\",\"properties\":{\"title\":\"Invoices\",\"isNew\":true}}");
            Receive(client, "{\"message\":\"trowser-did-show\"}");
            Receive(client, "{\"message\":\"show-pdf-dialog\",\"properties\":{\"url\":\"" + App.Base + "/a.pdf\"}}");
            // The query is dropped from the child window URL and the type becomes the title:
            // invoice?newWindow=1&txnId=5 opens Base/app/invoice titled Invoice.
            Receive(client, "{\"path\":\"invoice?newWindow=1&txnId=5\",\"type\":\"invoice\"}");
            // A report path keeps its query, token=PANDL, and marks the window as a detached
            // report.
            Receive(client, "{\"path\":\"reportv2?token=PANDL\",\"type\":\"report\"}");

            Assert.Equal("page-ready", Sent<BrowserProcessMessage>(0).MessageName);
            Assert.Equal("Invoices", Sent<BrowserProcessMessage>(0).MessageData);
            Assert.True(Sent<BrowserProcessMessage>(0).IsNewPage);
            Assert.Equal("trowser-did-show", Sent<BrowserProcessMessage>(1).MessageName);
            Assert.Equal(App.Base + "/a.pdf", Sent<BrowserProcessMessage>(2).MessageData);
            Assert.Equal(App.Base + "/app/invoice", Sent<ShowChildWindowMessage>(3).Message);
            Assert.Equal("Invoice", Sent<ShowChildWindowMessage>(3).WindowTitle);
            Assert.Equal(App.Base + "/app/reportv2?token=PANDL", Sent<ShowChildWindowMessage>(4).Message);
            Assert.True(Sent<ShowChildWindowMessage>(4).isReportDetachedWindow);
        }

        // A page-ready without title or isNew, and a new-window link without a query, still reach
        // the app.
        [Fact]
        public void PageReadyWithoutProperties_AndNewWindowLinkWithoutQuery_StillReachTheApp()
        {
            var client = new QBCefWebClient(core, app);

            Receive(client, "{\"message\":\"page-ready\",\"properties\":{}}");
            // Without a query the whole path, invoice/newWindow, is kept in the child window URL.
            Receive(client, "{\"path\":\"invoice/newWindow\",\"type\":\"invoice\"}");

            Assert.Equal("page-ready", Sent<BrowserProcessMessage>(0).MessageName);
            // A missing isNew reads as false.
            Assert.False(Sent<BrowserProcessMessage>(0).IsNewPage);
            Assert.Equal(App.Base + "/app/invoice/newWindow", Sent<ShowChildWindowMessage>(1).Message);
        }

        // Navigation: mail, phone and file links are blocked, external links leave for the system
        // browser, and the login browser completes the sign-in on the OAuth redirect.
        [Fact]
        public void OnBeforeBrowse_BlocksMailPhoneFile_SendsExternalOut_AndSignsInOnTheRedirect()
        {
            // Marks the core as the login browser, which the sign-in on the OAuth redirect in this
            // test relies on.
            core.isLoginBrowser = true;
            var handler = new QBCefWebRequestHandler(app, core);
            // True means the navigation is cancelled, as in CEF's OnBeforeBrowse; false lets it
            // load.
            Func<string, bool> browse = url => (bool)Cef.Call(handler, "OnBeforeBrowse", browser, browser.GetMainFrame(), new CefRequest { Url = url, Method = "GET" }, false);
            var signIn = new ManualResetEventSlim();
            // Subscribes before browsing so the event raised by the redirect is not missed; it is
            // awaited below with a 5 second limit because it can arrive after OnBeforeBrowse
            // returns.
            AuthorizationClientFactory.CreateAuthorizationClient().SignInCompleted += (s, e) => signIn.Set();

            Assert.True(browse("mailto:someone@example.com"));
            Assert.True(browse("tel:+15550100"));
            Assert.True(browse("file:///etc/hosts"));
            // Matches nativeapp/external, so it is cancelled here and handed outside; the target
            // points at port 9 on this machine.
            Assert.True(browse(App.Base + "/nativeapp/external?url=http%3A%2F%2Flocalhost%3A9%2Fa"));
            Assert.False(browse(App.Base + "/app/homepage"));
            // A redirect path with no code loads normally, while the next one, with code and
            // state, is taken over and starts the sign-in.
            Assert.False(browse("https://oauth.example/nativeredirect/v1/cancelled"));
            Assert.True(browse("https://oauth.example/nativeredirect/v1?code=abc&state=s"));

            Assert.True(signIn.Wait(5000));
            Assert.Equal(AuthorizationState.Authorized, AuthorizationClientFactory.CreateAuthorizationClient().AuthorizationState);
            // Removes the authorization data this sign-in stored, because the factory's client is
            // shared with later tests.
            AuthorizationClientFactory.DeleteAuthClientData();
        }

        // The sign-up page in the login browser switches on sign-up mode, where no request is
        // cached.
        [Fact]
        public void SignUpPage_TurnsOnSignUpMode_WhichCachesNothing()
        {
            core.isLoginBrowser = true;
            var handler = new QBCefWebRequestHandler(app, core);
            var script = new CefRequest { Url = App.Base + "/js/app.js", Method = "GET" };

            // Visiting SignUp.html in the login browser turns on the static IsSignUpActive flag.
            Cef.Call(handler, "OnBeforeBrowse", browser, browser.GetMainFrame(), new CefRequest { Url = App.Base + "/SignUp.html" }, false);
            try
            {
                Assert.True(QBOFTUWindowController.IsSignUpActive);
                // A null resource handler lets CEF load the script itself, so nothing passes
                // through the cache.
                Assert.Null(Cef.Call(handler, "GetResourceHandler", browser, browser.GetMainFrame(), script));
            }
            finally
            {
                // Reset in finally because the flag is static and would otherwise leave every
                // later test in sign-up mode.
                QBOFTUWindowController.IsSignUpActive = false;
            }
            // With sign-up off again, the same script gets a resource handler.
            Assert.NotNull(Cef.Call(handler, "GetResourceHandler", browser, browser.GetMainFrame(), script));
        }

        // Resource cache: a fresh response goes to the cache writer, encrypted with the per-install
        // key; the next request for it is answered from the cache with the stored headers.
        [Fact]
        public void CachedResource_IsWrittenEncrypted_ThenReplayedWithItsHeaders()
        {
            // A new name on every run, so no cache file from an earlier run answers the first
            // fetch.
            string url = App.Base + "/js/cache-" + Guid.NewGuid().ToString("N") + ".js";
            // The é takes two bytes in UTF-8, so the body is 19 bytes for 18 characters; Fetch
            // checks that the declared length is 19.
            byte[] body = Encoding.UTF8.GetBytes("var app = 'caché';");
            var handler = new QBCefWebRequestHandler(App.Messages, core);
            // The cache path with a fixed suffix appended; the wait in the serve step also checks
            // the same path with its last character removed.
            string cacheFile = QBWebCacheManager.GetCachedFileFullName(url) + "N06MA11";
            var serverResponse = new CefResponse { Status = 200, StatusText = "OK", MimeType = "text/javascript" };
            // The X-Note value has non-ASCII characters, so the replayed headers show whether
            // header text survives the round trip through the cache.
            serverResponse.SetHeaderMap(new NameValueCollection { { "Content-Type", "text/javascript" }, { "X-Note", "Grüße" } });

            CefResponse fresh = Fetch(handler, url, res =>
            {
                // The resource handler keeps its URL request client in a non-public field named
                // CefUrlRequestClient; reading it lets the test play the server side.
                var client = (CefUrlRequestClient)res.GetType().GetField("CefUrlRequestClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(res);
                // A successful finished request with the prepared response, used for both the data
                // and the completion call.
                var done = new FinishedUrlRequest(CefUrlRequestStatus.Success, serverResponse);
                Cef.Call(client, "OnDownloadData", done, new MemoryStream(body));
                Cef.Call(client, "OnRequestComplete", done);
                // The writer shares the body stream with the reader; let it finish first.
                SpinWait.SpinUntil(() => File.Exists(cacheFile) && !File.Exists(cacheFile.Substring(0, cacheFile.Length - 1)), 5000);
            }, body);

            Assert.Equal(200, fresh.Status);
            // The bytes on disk differ from the body, which is how the test sees that the file is
            // encrypted.
            Assert.NotEqual(body, File.ReadAllBytes(cacheFile));
            Assert.True(QBWebCacheManager.ShouldUseCachedResponse(url));

            // The serve step does nothing, so the handler must answer from the cache alone and
            // still continue the headers exactly once.
            CefResponse cached = Fetch(handler, url, res => { }, body);

            Assert.Equal(200, cached.Status);
            Assert.Equal("text/javascript", cached.GetHeaderMap()["Content-Type"]);
            Assert.Equal("Grüße", cached.GetHeaderMap()["X-Note"]);
        }

        /// <summary>
        /// Runs one request through the handler CEF gets for it: process it, let serve answer it
        /// when it goes to the server, then read headers and the whole body.
        /// </summary>
        private CefResponse Fetch(QBCefWebRequestHandler handler, string url, Action<CefResourceHandler> serve, byte[] expectedBody)
        {
            var request = new CefRequest { Url = url, Method = "GET" };
            // The cast fails when GetResourceHandler returns null, as it does in sign-up mode.
            var res = (CefResourceHandler)Cef.Call(handler, "GetResourceHandler", browser, browser.GetMainFrame(), request);
            var headersReady = new RecordingCallback();

            // The callback counts how often the handler declares its headers ready.
            Assert.True((bool)Cef.Call(res, "ProcessRequest", request, headersReady));
            serve(res);
            // Exactly one continue, whether the answer came from the server or from the cache.
            Assert.Equal(1, headersReady.Continued);

            var response = new CefResponse();
            // Slots for the response, the length and the redirect URL; the handler writes the
            // length back into slot 1, which must equal the body size, 19 in the cache test.
            object[] headerArgs = { response, 0L, null };
            Cef.Call(res, "GetResponseHeaders", headerArgs);
            Assert.Equal((long)expectedBody.Length, headerArgs[1]);

            var read = new MemoryStream();
            // Slots for the output stream, bytes to read, bytes read and the callback; 8 bytes per
            // call means the 19-byte body needs at least three calls.
            object[] readArgs = { read, 8, 0, null };
            while ((bool)Cef.Call(res, "ReadResponse", readArgs))
            {
                // A fresh array for each call, so the previous call's bytes-read output does not
                // carry over.
                readArgs = new object[] { read, 8, 0, null };
            }
            Assert.Equal(expectedBody, read.ToArray());
            return response;
        }

        // A request that fails without any response, or whose body could not be copied, still
        // lets CEF go on.
        [Fact]
        public void FailedRequest_WithoutResponseOrBody_StillContinues()
        {
            var handler = new QBCefWebRequestHandler(app, core);
            var request = new CefRequest { Url = App.Base + "/js/unreachable.js", Method = "GET" };
            var res = (CefResourceHandler)Cef.Call(handler, "GetResourceHandler", browser, browser.GetMainFrame(), request);
            var headersReady = new RecordingCallback();
            Cef.Call(res, "ProcessRequest", request, headersReady);
            var client = (CefUrlRequestClient)res.GetType().GetField("CefUrlRequestClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(res);

            // The default status and a null response: completion must still continue the headers
            // once.
            Cef.Call(client, "OnRequestComplete", new FinishedUrlRequest(default(CefUrlRequestStatus), null));

            Assert.Equal(1, headersReady.Continued);

            // One whose body could not be copied.
            res = (CefResourceHandler)Cef.Call(handler, "GetResourceHandler", browser, browser.GetMainFrame(), request);
            headersReady = new RecordingCallback();
            Cef.Call(res, "ProcessRequest", request, headersReady);
            client = (CefUrlRequestClient)res.GetType().GetField("CefUrlRequestClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(res);
            var done = new FinishedUrlRequest(CefUrlRequestStatus.Success, new CefResponse { Status = 200 });
            var unreadable = new MemoryStream();
            // Closing the stream makes any read from it throw ObjectDisposedException, so copying
            // the downloaded data fails.
            unreadable.Close();
            Cef.Call(client, "OnDownloadData", done, unreadable);
            Cef.Call(client, "OnRequestComplete", done);

            // Even after the failed copy, completion continues the headers once.
            Assert.Equal(1, headersReady.Continued);
        }

        // Popups: feedback, privacy and help pages open in the system browser; every popup is kept
        // on screen, and an ordinary popup leaves its opener a normal window.
        [Fact]
        public void OnBeforePopup_SendsHelpPagesOut_KeepsPopupsOnScreen_AndLeavesTheOpenerAlone()
        {
            // The help and feedback pages are settings; here they point at this machine.
            URLConfig.AddToMap("help_url", "http://localhost:9/help/");
            // Unlike help_url, this value has no scheme; the test still expects feedback popups to
            // leave for the system browser.
            URLConfig.AddToMap("QBO_USERVOICE_URL", "localhost:9/feedback/");
            var lifeSpan = new QBCefWebLifeSpanHandler(core);
            core.IsTrowserPresent = true;
            // The core is bound to the recording browser, with a trowser marked present, before
            // any popup is opened.
            core.OnCreated(browser);
            Func<string, CefWindowInfo, bool> popup = (url, info) =>
                (bool)Cef.Call(lifeSpan, "OnBeforePopup", browser, browser.GetMainFrame(), url, "", new CefPopupFeatures(), info, null, new CefBrowserSettings(), false);
            // Negative coordinates: the test expects help's X and print's Y to be clamped to 0 so
            // the popups stay on screen.
            var helpInfo = new CefWindowInfo { X = -40, Y = 10 };
            var printInfo = new CefWindowInfo { X = 30, Y = -5 };

            // True means the popup is cancelled and the page goes to the system browser; the print
            // page returns false and opens in the client.
            Assert.True(popup("http://localhost:9/help/article/1", helpInfo));
            Assert.True(popup("http://localhost:9/feedback/2", new CefWindowInfo()));
            Assert.False(popup(App.Base + "/app/print", printInfo));
            Assert.Equal(0, helpInfo.X);
            Assert.Equal(0, printInfo.Y);

            // Esc in the opener is no longer taken for closing a popup.
            var escape = new CefKeyEvent { EventType = CefKeyEventType.RawKeyDown, Modifiers = CefEventFlags.None, WindowsKeyCode = 0x1B };
            // 0x1B is the Esc virtual key code, sent as a raw key-down with no modifiers.
            Cef.Call(new QBCefWebKeyBoardEventHandler(core), "OnPreKeyEvent", browser, escape, IntPtr.Zero, false);
            Assert.False(browser.Host.Closed);
        }

        // A page's beforeunload prompt is answered, so leaving the page goes on.
        [Fact]
        public void BeforeUnloadPrompt_IsAnsweredWithLeave()
        {
            var callback = new RecordingJSDialogCallback();

            // True means the handler took the dialog; the callback must report success, which lets
            // the page be left.
            Assert.True((bool)Cef.Call(new QBCefWebJSDialogHandler(core), "OnBeforeUnloadDialog", browser, "Leave?", false, callback));
            Assert.True(callback.Success);
        }

        // The URL map goes from the browser process to each render process.
        [Fact]
        public void UrlMap_ReachesTheRenderProcessUrlConfig()
        {
            // A custom logout pattern goes into the browser process's map and then, through
            // OnRenderProcessThreadCreated, into extraInfo.
            URLConfig.AddToMap("QBO_LOGOUT_URL_PATTERN", "custom/signout");
            var extraInfo = new CefListValue();
            Cef.Call(new QBCefBrowserProcessHandler(), "OnRenderProcessThreadCreated", extraInfo);

            // The render process starts with an empty map.
            URLConfig.URLMap = new Dictionary<string, string>();
            // Loaded by assembly-qualified name; passing true makes a missing type throw instead
            // of returning null, and the true below allows a non-public constructor.
            Type renderType = Type.GetType("QBOWinsubproc.QBCefRenderProcessHandler, QBOWinsubproc", true);
            object render = Activator.CreateInstance(renderType, true);
            Cef.Call(render, "OnRenderThreadCreated", extraInfo);

            Assert.Equal("custom/signout", URLConfig.GetUrl("QBO_LOGOUT_URL_PATTERN"));
            // Base/custom/signout matches the passed pattern, so the render handler cancels the
            // navigation and sends one logout message to the browser.
            Assert.True((bool)Cef.Call(render, "OnBeforeNavigation", browser, browser.GetMainFrame(), new CefRequest { Url = App.Base + "/custom/signout" }, default(CefNavigationType), false));
            Assert.Equal("logout", Assert.Single(browser.Sent).Name);
        }
    }
}

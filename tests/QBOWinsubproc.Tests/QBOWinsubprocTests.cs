/*
 * Tests the render-process handler by calling its non-public CEF callbacks through reflection,
 * with recording fakes for the browser, the frame and the V8 context. RecordingContext logs every
 * evaluated script and answers only the scripts listed in its Results. RecordingBrowser logs every
 * message sent to the browser process, and V8 builds V8 objects from key/value pairs. xUnit
 * creates a new class instance per test, so the constructor's sequence (handler from QBCefApp,
 * OnRenderThreadCreated, page URL, OnContextCreated) runs fresh each time. Most assertions then
 * read Evaluated and Sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QBOWinsubproc;
using Xilium.CefGlue;
using Xunit;

namespace QBOWinClient.Tests
{
    /// <summary>
    /// A script context whose TryEval records the code and answers from Results; other code fails
    /// with no value, as CEF does for a script that throws.
    /// </summary>
    class RecordingContext : CefV8Context
    {
        /// <summary>
        /// Every script is logged in call order, including scripts that failed.
        /// </summary>
        public readonly List<string> Evaluated = new List<string>();
        public readonly Dictionary<string, CefV8Value> Results = new Dictionary<string, CefV8Value>();

        public override bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            Evaluated.Add(code);
            // A script gets a value only when its exact text is a key in Results; any other text
            // yields an exception and a false return.
            exception = Results.TryGetValue(code, out returnValue) ? null : new CefV8Exception("undefined");
            return exception == null;
        }
    }

    class RecordingFrame : CefFrame
    {
        public readonly RecordingContext Context = new RecordingContext();

        public override CefV8Context V8Context
        {
            get { return Context; }
        }
    }

    class RecordingBrowser : CefBrowser
    {
        /// <summary>
        /// GetMainFrame always returns this one frame, so a URL loaded on it is the page URL the
        /// handler sees.
        /// </summary>
        public readonly RecordingFrame Frame = new RecordingFrame();
        public readonly List<CefProcessMessage> Sent = new List<CefProcessMessage>();

        public override CefFrame GetMainFrame()
        {
            return Frame;
        }

        public override bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            // Every outgoing message must target the browser process.
            Assert.Equal(CefProcessId.Browser, target);
            Sent.Add(message);
            return true;
        }
    }

    /// <summary>
    /// Wraps a plain .NET value, such as a bool or a string, through the base constructor.
    /// </summary>
    class V8 : CefV8Value
    {
        public V8(object value) : base(value)
        {
        }

        /// <summary>
        /// Arguments alternate key and value. For example, Object("path", "x") gives an object
        /// whose path is "x". Values that are already CefV8Value are nested as they are, and an odd
        /// argument count throws IndexOutOfRangeException.
        /// </summary>
        public static CefV8Value Object(params object[] keysAndValues)
        {
            CefV8Value o = CreateObject(null);
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                object value = keysAndValues[i + 1];
                o.SetValue((string)keysAndValues[i], value as CefV8Value ?? new V8(value), CefV8PropertyAttribute.None);
            }
            return o;
        }
    }

    public class QBOWinsubprocTests
    {
        private readonly RecordingBrowser browser = new RecordingBrowser();
        private readonly CefRenderProcessHandler handler;

        static QBOWinsubprocTests()
        {
            // %APPDATA%, where the log goes, is a temp folder: Mono takes it from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestUtil.NewTempDir());
        }

        /// <summary>
        /// As CEF does in a render process: the app gives the handler, which first gets the
        /// browser process's URL settings (none here, so the defaults apply).
        /// </summary>
        public QBOWinsubprocTests()
        {
            // GetRenderProcessHandler is non-public, so it is reached through Call like the other
            // callbacks.
            handler = (CefRenderProcessHandler)Call(new QBCefApp(), "GetRenderProcessHandler");
            CefListValue extraInfo = new CefListValue();
            // Slot 0 holds an empty dictionary, meaning no URL settings from the browser process.
            extraInfo.SetDictionary(0, CefDictionaryValue.Create());
            Call(handler, "OnRenderThreadCreated", extraInfo);
            // This page URL is the one later reported in "URLs Visited" messages.
            browser.Frame.LoadUrl("https://app.example/app/invoices");
            LoadPage();
        }

        /// <summary>
        /// A page's script context is created: window.QBOMacApp gets a new V8 handler.
        /// </summary>
        private void LoadPage()
        {
            Call(handler, "OnContextCreated", browser, browser.Frame, browser.Frame.Context);
        }

        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Only non-public instance methods are found; a public or misspelled name gives
                // null, and the call then throws NullReferenceException.
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception makes a test fail with the handler's own
                // exception rather than the reflection wrapper.
                throw ex.InnerException;
            }
        }

        private bool Navigate(string url)
        {
            // Returns the handler's result, where true means the navigation is cancelled.
            return (bool)Call(handler, "OnBeforeNavigation", browser, browser.Frame, new CefRequest { Url = url }, default(CefNavigationType), false);
        }

        /// <summary>
        /// The optional argument is set at index 0 only when it is given.
        /// </summary>
        private void Receive(string name, string arg = null)
        {
            CefProcessMessage message = CefProcessMessage.Create(name);
            if (arg != null)
            {
                message.Arguments.SetString(0, arg);
            }
            Call(handler, "OnProcessMessageReceived", browser, CefProcessId.Browser, message);
        }

        private CefV8Value CallQBOMacApp(string name, params CefV8Value[] args)
        {
            // Calls the function stored on window.QBOMacApp when the page context was created.
            return browser.Frame.Context.GetGlobal().GetValue("QBOMacApp").GetValue(name).ExecuteFunction(null, args);
        }

        [Fact]
        public void Exe_StartsAndEndsWithTheRuntimeExitCode()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // -1 from ExecuteProcess; a Unix exit status keeps only its low byte.
            Assert.Equal(-1, (sbyte)TestUtil.RunExe(Path.Combine(dir, "QBOWinsubproc.exe"), "", dir));
        }

        [Fact]
        public void IntuitNativeNavigation_SendsTheCallbackDataAndIsCancelled()
        {
            // Only this exact script is answered, so the navigation must evaluate it to read the
            // page's payload.
            browser.Frame.Context.Results["QBO_EMBEDDED_CALLBACKS['getInfo2'].data();"] = CefV8Value.CreateString("{\"cmd\":\"getInfo\"}");

            Assert.True(Navigate("intuitnative://call?v=2&cmd=getInfo"));

            // The payload is read first and the success callback follows; the payload string
            // itself becomes the sent message's name.
            Assert.Equal(new[] { "QBO_EMBEDDED_CALLBACKS['getInfo2'].data();", "QBO_EMBEDDED_CALLBACKS['getInfo2'].success(\"success\");" }, browser.Frame.Context.Evaluated);
            Assert.Equal("{\"cmd\":\"getInfo\"}", browser.Sent.Single().Name);
        }

        [Fact]
        public void IntuitNativeNavigation_WithoutPageCallback_SendsNothingAndGoesOn()
        {
            // Without a Results entry the data() script fails, so the navigation goes on and
            // nothing is sent.
            Assert.False(Navigate("intuitnative://call?v=2&cmd=missing"));

            Assert.Empty(browser.Sent);
        }

        /// <summary>
        /// In the second row CompanyId=11 is sent even though an empty companyid follows. Logout is
        /// cancelled and carries no argument, so GetString(0) is null.
        /// </summary>
        [Theory]
        [InlineData("https://app.example/app/openCompany?companyid=4620", false, "switch_company", "4620")]
        [InlineData("https://app.example/iamapplyswitch?CompanyId=11&companyid=", false, "switch_company", "11")]
        [InlineData("https://app.example/login/logout", true, "logout", null)]
        public void CompanyAndLogoutUrls_SendTheirMessage(string url, bool cancelled, string name, string companyId)
        {
            Assert.Equal(cancelled, Navigate(url));

            CefProcessMessage sent = browser.Sent.Single();
            Assert.Equal(name, sent.Name);
            Assert.Equal(companyId, sent.Arguments.GetString(0));
        }

        [Fact]
        public void OpenNewWindow_SendsWindowCreateWithThePath_AndWithoutArgumentNothing()
        {
            // Both calls return null; only the call with a path sends window_create.
            Assert.Null(CallQBOMacApp("openNewWindow", V8.Object("path", "reportv2?token=PL")));
            Assert.Null(CallQBOMacApp("openNewWindow"));

            CefProcessMessage sent = browser.Sent.Single();
            Assert.Equal("window_create", sent.Name);
            Assert.Equal("reportv2?token=PL", sent.Arguments.GetString(0));
        }

        [Theory]
        [InlineData(true, "ok", 0)]
        [InlineData(false, null, 1)]
        public void CanHandleViewRequest_AnswersNewWindowsAndReportsVisitedUrls(bool newWindow, string answer, int sent)
        {
            // With newWindow the call answers "ok" and reports nothing; without it the call
            // answers null and reports the page URL once as visited.
            CefV8Value result = CallQBOMacApp("canHandleViewRequest", V8.Object("type", "invoice", "id", "12", "path", "invoice?txnId=12", "newWindow", newWindow));

            Assert.Equal(answer, result == null ? null : result.GetStringValue());
            Assert.Equal(sent, browser.Sent.Count(m => m.Name == "URLs Visited" && m.Arguments.GetString(0) == "https://app.example/app/invoices"));
        }

        [Fact]
        public void IsWindowDetached_OnlyInAnUnnamedWindow_WhichThenReportsNoVisitedUrls()
        {
            // The window has not been named yet, so it reports itself as detached (1), and
            // canHandleViewRequest then sends no visited URLs.
            Assert.Equal(1, CallQBOMacApp("isWindowDetached").GetIntValue());
            Assert.Null(CallQBOMacApp("canHandleViewRequest", V8.Object("type", "", "id", "", "path", "", "newWindow", false)));
            Assert.Empty(browser.Sent);

            // The "main" message names the window; after a fresh context, isWindowDetached returns
            // null.
            Receive("main");
            LoadPage();
            Assert.Null(CallQBOMacApp("isWindowDetached"));
        }

        [Fact]
        public void RememberMe_SendsTheFlag()
        {
            Assert.Null(CallQBOMacApp("rememberMe", new V8(true)));

            CefProcessMessage sent = browser.Sent.Single();
            Assert.Equal("rememberMe", sent.Name);
            Assert.True(sent.Arguments.GetBool(0));
        }

        /// <summary>
        /// The scripts must match exactly. The route row escapes the apostrophe, and only
        /// global_action ends with a semicolon.
        /// </summary>
        [Theory]
        [InlineData("route", "/app/customer's", "qbo.embeddedController.route('/app/customer\\'s')")]
        [InlineData("show_lightbox", "upgrade", "qbo.embeddedController.openWhiteBox('upgrade')")]
        [InlineData("global_action", "qbo_global_help", "qbo.embeddedController.globalAction('qbo_global_help');")]
        public void ScriptMessages_EvaluateTheirScript(string name, string arg, string script)
        {
            Receive(name, arg);

            // Each message evaluates exactly one script and sends no reply.
            Assert.Equal(script, browser.Frame.Context.Evaluated.Single());
            Assert.Empty(browser.Sent);
        }

        [Theory]
        [InlineData("Invoices", 1)]
        [InlineData(null, 0)]
        public void ContentTitle_AnswersWithTheTitle_OnlyWhenThereIsOne(string title, int replies)
        {
            // The null-title row leaves no Results entry, so the title script fails and no reply
            // is sent.
            if (title != null)
            {
                browser.Frame.Context.Results["qbo.embeddedController.contentTitle(false)"] = CefV8Value.CreateString(title);
            }

            Receive("contentTitle");

            Assert.Equal(replies, browser.Sent.Count(m => m.Name == "contentTitle" && m.Arguments.GetString(0) == title));
        }

        [Theory]
        [InlineData(false, 1, "qbo.embeddedController.isActiveViewDirty();")]
        [InlineData(true, 0, "qbo.embeddedController.showSpinner(false);qbo.embeddedController.showDirtyDialog(function (){qbo.embeddedController.setDirtyEnabled(false);})")]
        public void IsWindowDirty_EchoesWhenClean_ElseShowsTheDirtyDialog(bool dirty, int echoes, string lastScript)
        {
            // When the view is clean, IsWindowDirty is echoed back. When it is dirty, no echo is
            // sent and the dirty-dialog script is the last one evaluated.
            browser.Frame.Context.Results["qbo.embeddedController.isActiveViewDirty();"] = new V8(dirty);

            Receive("IsWindowDirty");

            Assert.Equal(echoes, browser.Sent.Count(m => m.Name == "IsWindowDirty"));
            Assert.Equal(lastScript, browser.Frame.Context.Evaluated.Last());
        }

        [Fact]
        public void SetCompanyAndUserInfo_AnswersWithCompanyAndUserDictionaries()
        {
            var results = browser.Frame.Context.Results;
            // Each expression the handler reads is answered separately: the sku object, the
            // parent-company flag, the user and the user's permissions.
            results["qbo.sku"] = V8.Object("isSimpleStartSku", false, "isPlusSku", true, "isPayrollSku", false, "isGlobalCompany", false,
                "isBasicSku", false, "isAccountantSku", false, "name", "Plus", "mnemonic", "PLUS", "id", 4620,
                "isEligibleForDesktopImport", true, "isClassicMigrator", false, "isQBOLiteSku", false);
            results["qbo.isParentCompany"] = new V8(true);
            results["qbo.user"] = V8.Object("authId", "auth1", "isAdmin", true, "isMasterAdmin", false, "id", "7", "agentId", "a7",
                "roleType", "Admin", "permissions", V8.Object());
            results["qbo.user.permissions"] = V8.Object("accountingPermission", "full", "companyInformationPermission", "view",
                "manageClientsPermission", "none", "subscriptionAndBillingPermission", "full", "userManagementPermission", "full");

            Receive("SetCompanyAndUserInfo");

            CefProcessMessage sent = browser.Sent.Single();
            Assert.Equal("updatecompanyinfo", sent.Name);
            CefDictionaryValue company = sent.Arguments.GetDictionary(0), user = sent.Arguments.GetDictionary(1);
            Assert.True(company.GetBool("isPlusSku"));
            Assert.Equal("PLUS", company.GetString("mnemonic"));
            Assert.Equal(4620, company.GetInt("id"));
            // IsAccountant is expected true even though isAccountantSku is false, with
            // qbo.isParentCompany answered true.
            Assert.True(company.GetBool("IsAccountant"));
            Assert.Equal("auth1", user.GetString("authId"));
            Assert.True(user.GetBool("isAdmin"));
            // accountingPermission, read from qbo.user.permissions, appears directly in the user
            // dictionary.
            Assert.Equal("full", user.GetString("accountingPermission"));
        }

        [Fact]
        public void AnalyticsCloseMessage_IsEchoedToTheBrowserOnce()
        {
            browser.Frame.LoadUrl("https://analytics.example/static/analytics/simbaAnalytics.html");
            CefProcessMessage message = CefProcessMessage.Create("sc_call");
            message.Arguments.SetString(0, "track('close')");
            message.Arguments.SetString(1, "close_webview_msg");

            Call(handler, "OnProcessMessageReceived", browser, CefProcessId.Browser, message);

            // Assert.Same requires the received message object itself to be forwarded, and its
            // first argument is evaluated once as a script.
            Assert.Same(message, browser.Sent.Single());
            Assert.Equal("track('close')", browser.Frame.Context.Evaluated.Single());
        }
    }
}

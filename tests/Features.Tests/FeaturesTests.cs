/*
 * Exercises the client's feature layer in-process. It checks the MessageProvider's routing by
 * message type and how it drops subscribers, the message each command handler sends, the localized
 * PDF the FAQ command opens, and how the analytics tracker queues events until its page has a URL.
 * Each test builds its own MessageProvider and subscribes recorders before the code under test
 * runs, so the recorded messages come only from that call. Several tests reach handler types and
 * private members by name through reflection, so a rename breaks them at run time rather than at
 * compile time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Features.QBCommands;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Xilium.CefGlue;
using Xunit;

namespace QBOWinClient.Tests
{
    public class FeaturesTests
    {
        static FeaturesTests()
        {
            // TestEnv.Init is empty; calling it only forces TestEnv's static constructor to run,
            // so XDG_CONFIG_HOME points at a temp folder before any type under test computes an
            // app-data path.
            TestEnv.Init();
        }

        [Fact]
        public void MessageProvider_DeliversByMessageType_UntilUnregistered()
        {
            var provider = new MessageProvider();
            var names = new List<string>();
            int lightBoxes = 0;
            // The delegate is kept in a local so that the very instance that was registered is the
            // one handed to Unregister, and so that it stays reachable for the whole test.
            Action<BrowserProcessMessage> onBrowser = m => names.Add(m.MessageName);
            provider.Register(onBrowser);
            // This handler is registered for a different message type, so its counter staying at 0
            // shows that Notify delivers only to subscribers of the notified message's type.
            provider.Register<ShowLightBoxMessage>(m => lightBoxes++);

            provider.Notify(new BrowserProcessMessage { MessageName = "zoomin" });
            // "zoomin" is sent before Unregister and "zoomout" after it, so the expected list
            // holds exactly one name.
            provider.Unregister(onBrowser);
            provider.Notify(new BrowserProcessMessage { MessageName = "zoomout" });

            Assert.Equal(new[] { "zoomin" }, names);
            Assert.Equal(0, lightBoxes);
        }

        // A view closed without unregistering: its handler must not keep it alive and running.
        [Fact]
        public void MessageProvider_DropsASubscriberNothingElseHolds()
        {
            var provider = new MessageProvider();
            var names = new List<string>();
            // Registration happens in a separate, non-inlined method so that no local in this
            // frame still references the Subscriber when the collection runs.
            RegisterClosedView(provider, names);
            // Collecting and then waiting for finalizers ensures an unreachable subscriber is gone
            // before Notify is called.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            provider.Notify(new BrowserProcessMessage { MessageName = "zoomin" });

            // The list is still held by this test, so an empty list means the collected
            // subscriber's handler never ran, not that the list itself was lost.
            Assert.Empty(names);
        }

        /// <summary>
        /// Without NoInlining the JIT could inline this method, and the Subscriber could then stay
        /// live in the caller's frame during GC.Collect.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RegisterClosedView(MessageProvider provider, List<string> names)
        {
            // The delegate's target is the new Subscriber, which nothing else references once this
            // method returns.
            provider.Register<BrowserProcessMessage>(new Subscriber { Names = names }.OnBrowser);
        }

        /// <summary>
        /// The handler is an instance method, so the delegate's target is this object rather than
        /// the list, and the object can be collected while the list survives.
        /// </summary>
        private class Subscriber
        {
            public List<string> Names;

            public void OnBrowser(BrowserProcessMessage msg)
            {
                Names.Add(msg.MessageName);
            }
        }

        // Each native handler, built by name as QBCommandFactory builds it, sends the message its
        // receiver (WindowManager, QBCefLaunch) handles. Unknown menu ids reach the browser handler.
        [Theory]
        [InlineData("AboutFenriVexQBCommandHandler", typeof(ShowAboutDialogMessage), null, null)]
        [InlineData("EnterFullScreenModeQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "enterfullscreenmode")]
        [InlineData("FavoriteThisPageQBCommandHandler", typeof(SaveAsFavoriteMessage), null, null)]
        [InlineData("ManageFavoritesQBCommandHandler", typeof(ShowToolTipFavoriteMessage), null, null)]
        [InlineData("MinimizeQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "minimize")]
        [InlineData("MaximizeQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "maximize")]
        [InlineData("SnapToLeftQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "snaptotheleft")]
        [InlineData("SnapToRightQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "snaptotheright")]
        [InlineData("QuitFenrivexQBCommandHandler", typeof(CloseMainWindowMessage), "MessageData", CloseMainWindowMessage.EventMessage.CloseAppCompletely)]
        [InlineData("SignOutQBCommandHandler", typeof(CloseMainWindowMessage), "MessageData", CloseMainWindowMessage.EventMessage.SignOut)]
        [InlineData("SendFeedbackQBCommandHandler", typeof(GlobalActionMessage), "Message", "feedback")]
        [InlineData("HelpQBCommandHandler", typeof(GlobalActionMessage), "Message", "help")]
        [InlineData("ZoomResetQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "zoomreset")]
        [InlineData("ZoomInQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "zoomin")]
        [InlineData("ZoomOutQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "zoomout")]
        [InlineData("CreateCustomerQBCommandHandler", typeof(ShowLightBoxMessage), "Message", "qbo_create_customer")]
        [InlineData("CreateVendorQBCommandHandler", typeof(ShowLightBoxMessage), "Message", "qbo_create_vendor")]
        [InlineData("CreateEmployeeQBCommandHandler", typeof(ShowLightBoxMessage), "Message", "qbo_create_employee")]
        [InlineData("RefreshQBCommandHandler", typeof(RefreshButtonClickedMessage), null, null)]
        [InlineData("SaveAndNewQBCommandHandler", typeof(QBOTrowserActionMessage), "Message", "qbo_save_new")]
        [InlineData("SaveAndCloseQBCommandHandler", typeof(QBOTrowserActionMessage), "Message", "qbo_save_close")]
        [InlineData("SaveAndSendQBCommandHandler", typeof(QBOTrowserActionMessage), "Message", "qbo_save_send")]
        [InlineData("PrintQBCommandHandler", typeof(QBOTrowserActionMessage), "Message", "qbo_print")]
        [InlineData("MenuRequestToBrowserCommandHandler", typeof(BrowserProcessMessage), "MessageData", "reportsmenu")]
        [InlineData("UserPreferenceHandler", typeof(UpdateDBMessage), "Message", "OpenInNewWindowPreference")]
        [InlineData("ClearCacheQBCommandHandler", typeof(BrowserProcessMessage), "MessageName", "clearcache")]
        public void CommandHandler_SendsItsMessage(string handlerName, Type messageType, string property, object expected)
        {
            // Handler types are found by their simple name in the QBCommands namespace. A
            // misspelled name gives a null type, and Activator.CreateInstance then throws
            // ArgumentNullException.
            Type type = typeof(AbstractQBCommandHandler).Assembly.GetType("Intuit.FenriVex.QBOWinClient.Features.QBCommands." + handlerName);
            var handler = (AbstractQBCommandHandler)Activator.CreateInstance(type);
            var provider = new MessageProvider();
            var sent = new List<object>();
            // Record<T> is generic, but messageType is known only at run time, so the method is
            // closed over messageType and invoked by reflection. For example, the
            // ZoomInQBCommandHandler row subscribes the recorder to BrowserProcessMessage.
            typeof(FeaturesTests).GetMethod("Record", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(messageType).Invoke(null, new object[] { provider, sent });
            handler.MessageProvider = provider;

            // Every row passes "reportsmenu" as the argument. Only the
            // MenuRequestToBrowserCommandHandler row checks it, expecting it back as MessageData.
            Assert.True(handler.Execute("reportsmenu"));

            // Assert.Single fails if the handler sends none or more than one message of the
            // expected type.
            object message = Assert.Single(sent);
            // Rows with a null property check only the type and the count. For example,
            // AboutFenriVexQBCommandHandler must send one ShowAboutDialogMessage.
            if (property != null)
            {
                // The expected value is compared with object equality, so the enum rows compare
                // boxed CloseMainWindowMessage.EventMessage values.
                Assert.Equal(expected, messageType.GetProperty(property).GetValue(message));
            }
        }

        // The provider holds its subscribers weakly: the list, which the test holds, is the target.
        private static void Record<T>(IMessageProvider provider, List<object> sent) where T : class
        {
            // Registering the list's Add method makes the list the delegate's target.
            provider.Register<T>(sent.Add);
        }

        // Under Mono an executable file is "opened" by running it, so a script in place of the
        // localized PDF tells which file the command opened.
        [Theory]
        [InlineData("AppFaqQBCommandHandler", "FenriVexWindowsFAQs")]
        public void PdfCommand_OpensTheCompanyLocalesPdf(string handlerName, string pdfName)
        {
            // The test expects the command to open <pdfName>.fr-CA.pdf from the HelpPdfs folder
            // under the client's document path, so that folder is created first.
            string pdfFolder = Path.Combine(UtilityMethods.GetQBWinClientDocumentPath(), "HelpPdfs");
            Directory.CreateDirectory(pdfFolder);
            string pdf = Path.Combine(pdfFolder, pdfName + ".fr-CA.pdf");
            string opened = Path.Combine(TestUtil.NewTempDir(), "opened");
            // The script writes its own path ($0) into the opened file, so that file's content
            // names the file that was run.
            File.WriteAllText(pdf, "#!/bin/sh\necho \"$0\" > '" + opened + "'\n");
            // WaitForExit ensures the executable bit is set before the command tries to open the
            // file.
            Process.Start("chmod", "+x \"" + pdf + "\"").WaitForExit();
            // The fr-CA company locale matches the file's suffix; the command must pick the
            // locale-specific PDF.
            UserInfo.SetCurrentCompanyLocale("fr-CA");
            Type type = typeof(AbstractQBCommandHandler).Assembly.GetType("Intuit.FenriVex.QBOWinClient.Features.QBCommands." + handlerName);

            try
            {
                Assert.True(((AbstractQBCommandHandler)Activator.CreateInstance(type)).Execute());
                // The file is opened in another process, so the test polls up to 50 times at 100
                // ms, about 5 seconds, for the marker file to appear.
                for (int i = 0; i < 50 && !File.Exists(opened); i++)
                {
                    Thread.Sleep(100);
                }
                // Trim drops the newline that echo adds, and the full path is compared so that a
                // relative path would not match.
                Assert.Equal(Path.GetFullPath(pdf), File.ReadAllText(opened).Trim());
            }
            finally
            {
                // The fake PDF is deleted even when an assertion fails, so later runs do not find
                // a leftover fr-CA file.
                File.Delete(pdf);
            }
        }

        /// <summary>
        /// Records process messages instead of sending them, and requires each one to target the
        /// renderer process.
        /// </summary>
        private class RecordingBrowser : CefBrowser
        {
            public readonly List<CefProcessMessage> Sent = new List<CefProcessMessage>();

            public override bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
            {
                Assert.Equal(CefProcessId.Renderer, target);
                Sent.Add(message);
                return true;
            }
        }

        [Fact]
        public void TrackEvent_QueuesUntilTheAnalyticsPageHasAUrl_ThenSendsScCall()
        {
            var browser = new RecordingBrowser();
            // The tracker and QBAnalyticsUser are singletons; this test sets their browser and
            // user fields.
            QBAnalyticsWebTracker tracker = QBAnalyticsWebTracker.Instance;
            tracker.WebViewHandle = browser;
            QBAnalyticsUser.Instance.UserId = "User1";
            QBAnalyticsUser.Instance.RealmId = "9130";

            // The first event is accepted but nothing is sent yet, because the main frame has not
            // loaded the tracker's URL.
            Assert.True(tracker.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_REFRESH));
            Assert.Empty(browser.Sent);

            // Once the frame holds the tracker's own URL, the next TrackEvent sends.
            browser.GetMainFrame().LoadUrl(tracker.GetUrlString());
            Assert.True(tracker.TrackEvent(QBDAnalyticsEvent.CATEGORY_TOOLBAR, QBDAnalyticsEvent.ACTION_HELP_CLICK,
                new Dictionary<string, object> { { QBDAnalyticsEvent.SEGMENT_MENU_ITEM_KEY, "help" } }));

            // One sc_call carries three scripts: a trackUser call, a trackEvents call with an
            // array, and the help event.
            CefProcessMessage message = Assert.Single(browser.Sent);
            Assert.Equal("sc_call", message.Name);
            Assert.Equal(3, message.Arguments.Count);
            Assert.StartsWith("INTUIT.trackUser({", message.Arguments.GetString(0));
            Assert.StartsWith("INTUIT.trackEvents([{", message.Arguments.GetString(1));
            string helpEvent = message.Arguments.GetString(2);
            Assert.Contains("\"action\":\"Help\"", helpEvent);
            Assert.Contains("\"menuItem\":\"help\"", helpEvent);
            Assert.Contains("\"OSName\":", helpEvent);
            // The user id was set as "User1" but is expected as "user1", and distinct_id carries
            // the realm id 9130.
            Assert.Contains("\"userId\":\"user1\"", helpEvent);
            Assert.Contains("\"distinct_id\":\"9130\"", helpEvent);
        }
    }
}

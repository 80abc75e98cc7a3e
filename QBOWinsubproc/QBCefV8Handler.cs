/*
 * Handles native functions called from page script in a CEF render subprocess, answering window
 * queries and passing requests to the browser process as named process messages. Execute picks a
 * branch by function name and returns true only where it set a return value, so branches that only
 * send a message report unhandled. Per-instance flags remember whether this window answered as
 * detached or report. The static args holds the last switchVOContext payload as JSON text, which
 * performSwitch evaluates back in the page.
 */
using System;
using QBOWinsubproc;
using System.Windows.Forms;
using Microsoft.Win32;
using Xilium.CefGlue;
using System.IO;

namespace QBOWinsubproc
{
    internal class QBCefV8Handler : CefV8Handler
    {
        /// <summary>
        /// Static, so a payload captured by one handler instance is visible to every instance in
        /// the process, including a performSwitch call on another browser.
        /// </summary>
        public static string args;
        public bool argsHasValid;

        string _windowName = string.Empty;

        bool _isReportWindow = false;

        CefBrowser browser;

        CefV8Value ret;
        CefV8Exception exx;

        internal QBCefV8Handler(CefBrowser browser, string windowName, bool reportWindow)
        {
            this.browser = browser;
            this._windowName = windowName;
            this._isReportWindow = reportWindow;
            argsHasValid = false;
        }

        /// <summary>
        /// Splices args into the script without quoting, so the text must be a JSON literal stored
        /// by switchVOContext. While args is still null, the concatenation yields an empty argument
        /// list.
        /// </summary>
        public void performSwitch() {
            browser.GetMainFrame().V8Context.TryEval("qbo.embeddedController.switchVOContext(" + args + ")", out ret, out exx);
        }

        /// <summary>
        /// Set only by the isWindowDetached query. Once it is true, canHandleViewRequest stops
        /// reporting visited URLs for this window.
        /// </summary>
        bool isWindowDetached = false;
        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            CefV8Context context = CefV8Context.GetCurrentContext();

            exception = null;
            returnValue = null;
            bool handled = false;

            #region Window Management

            if (name == "isWindowDetached")
            {
                // An empty window name marks the detached case. A named window leaves returnValue
                // null and returns false.
                if (string.IsNullOrEmpty(this._windowName))
                {
                    returnValue = CefV8Value.CreateInt(1);
                    handled = true;
                    isWindowDetached = true;
                }
            }
            else if (name == "openNewWindow")
            {
                if (arguments != null && arguments.Length > 0 && arguments[0] != null  && arguments[0].GetValue("path") != null)
                {
                    string path = arguments[0].GetValue("path").GetStringValue();

                    CefProcessMessage windowCreateMessage = CefProcessMessage.Create("window_create");
                    windowCreateMessage.Arguments.SetString(0, path);
                    // handled stays false here, so script sees the call as unhandled, while the
                    // browser process receives the path.
                    this.browser.SendProcessMessage(CefProcessId.Browser, windowCreateMessage);
                }
            }
            else if (name == "supportsNewWindow")
            {
                returnValue = CefV8Value.CreateInt(1);
                handled = true;
            }
            else if (name == "isWindowReport")
            {
                if (string.IsNullOrEmpty(this._windowName) && this._isReportWindow)
                {
                    returnValue = CefV8Value.CreateInt(1);
                    handled = true;
                    // One-shot: the first query answers 1, and later queries fall through
                    // unhandled.
                    this._isReportWindow = false;
                }
            }
            else if (name == "canHandleViewRequest")
            {
                var type = arguments[0].GetValue("type").GetStringValue();
                var id = arguments[0].GetValue("id").GetStringValue();
                var path = arguments[0].GetValue("path").GetStringValue();
                bool requestingNewWindow = arguments[0].GetValue("newWindow").GetBoolValue();

                // Example: newWindow true returns "ok". newWindow false on a window not marked
                // detached sends the current main-frame URL instead.
                if (requestingNewWindow)
                {
                    returnValue = CefV8Value.CreateString("ok");
                    handled = true;
                }

                if (!requestingNewWindow && !isWindowDetached) {
                    CefProcessMessage msg = CefProcessMessage.Create("URLs Visited");
                    string thisURL = browser.GetMainFrame().Url;
                    msg.Arguments.SetString(0, thisURL);
                    this.browser.SendProcessMessage(CefProcessId.Browser, msg);
                }
            }
            else if (name == "switchVOContext") {
                // Fetch the arguments
                ret = CefV8Value.CreateObject(null);
                // The eval's result is the assigned function itself, so ret can be called next
                // with the page's own arguments. The function leaves their JSON text on
                // qbo.embeddedController.temp for the second eval to read back.
                context.TryEval("qbo.embeddedController.tempFunc = function(a){qbo.embeddedController.temp = JSON.stringify(a).toString();};", out ret, out exx);
                ret.ExecuteFunction(null, arguments);
                context.TryEval("qbo.embeddedController.temp", out ret, out exx);
                args = ret.GetStringValue();
                argsHasValid = true;
                CefProcessMessage SwitchVOMsg = CefProcessMessage.Create("switchVOContext");
                SwitchVOMsg.Arguments.SetString(0, args);
                this.browser.SendProcessMessage(CefProcessId.Browser, SwitchVOMsg);
            }
            #endregion
            else if (name.Equals("rememberMe", StringComparison.CurrentCultureIgnoreCase))
            {
                bool bShowPersistentCookies = false;
                if (arguments != null && arguments.Length > 0)
                {
                    // With no argument the flag stays false, so the browser process still gets a
                    // rememberMe message carrying false.
                    bShowPersistentCookies = arguments[0].GetBoolValue();
                }
                CefProcessMessage rememberMeMsg = CefProcessMessage.Create("rememberMe");
                rememberMeMsg.Arguments.SetBool(0, bShowPersistentCookies);
                this.browser.SendProcessMessage(CefProcessId.Browser, rememberMeMsg);
            }
           
            return handled;
        }
    }
}

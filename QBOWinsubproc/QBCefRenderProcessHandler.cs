/*
 * Runs inside the CEF render process and links the hosted web page with the browser process. At
 * thread start, OnRenderThreadCreated copies URL patterns from the browser's extra info into
 * URLConfig, and populateConfig caches them with defaults. OnBeforeNavigation then matches each
 * navigation against these patterns, turns matches into process messages and cancels some of those
 * navigations. OnProcessMessageReceived takes commands from the browser process, runs page script
 * through the main frame's V8 context and often replies with a message of its own. The "main" and
 * "reportWindow" messages set state that OnContextCreated passes to the QBCefV8Handler behind the
 * injected QBOMacApp object, so they only affect contexts created after they arrive.
 */
using System;
using System.Diagnostics;
using System.Text;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Xilium.CefGlue;
using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace QBOWinsubproc
{
    class QBCefRenderProcessHandler : CefRenderProcessHandler
    {
        /// <summary>
        /// Set to true by the "reportWindow" message and never reset. Each new QBCefV8Handler
        /// receives the value current at context creation.
        /// </summary>
        bool reportWindow;
        /// <summary>
        /// Holds "main" once that message arrives and is empty until then. It is read only when a
        /// V8 context is created.
        /// </summary>
        string windowName = string.Empty;
        /// <summary>
        /// Stays empty unless the URL map contains QBO_CLIENT_LOGOUT_URL_PATTERN. While it is
        /// empty, the client-logout branch of OnBeforeNavigation stays off.
        /// </summary>
        string clientLogoutURL = string.Empty;
        /// <summary>
        /// Replaced each time a context is created, so it refers to the handler of the most
        /// recently created context.
        /// </summary>
        QBCefV8Handler handler;

        /// <summary>
        /// Debug, Info and Warn output from this class goes to the file log through this service.
        /// </summary>
        ILogService logService = new FileLogService(typeof(QBCefRenderProcessHandler));

        /// <summary>
        /// Substring patterns tested against navigation URLs. They stay null until populateConfig
        /// runs inside OnRenderThreadCreated.
        /// </summary>
        string openCompanyURL;
        string iamApplySwitchURL;
        string logoutURL;
        /// <summary>
        /// Compared with lowercased query parameter names, so it can only match if it is lowercase
        /// itself; the default "companyid" is.
        /// </summary>
        string companyIdKey;

        /// <summary>
        /// Returning true cancels the navigation. Only three branches do so: the callback branch
        /// when data() yields a string, the logout branch and the client-logout branch. The
        /// company-switch branch only notifies the browser process and lets navigation continue.
        /// Branches are tested in order, so a URL matching several patterns takes the first match.
        /// </summary>
        protected override bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            CefV8Exception exx;
            CefV8Value returninformation = CefV8Value.CreateString(String.Empty);
            if (request.Url.StartsWith(@"intuitnative"))
            {
                /*This is the description of the API command*/
                string command = GetInfoFromUrl(request.Url, "Command");
                string version = GetInfoFromUrl(request.Url, "Version");
                /*invoke the call back function from QBO*/
                string callbackName = EscapeJavaScriptString(command + version);
                // The key is escaped because it sits inside single quotes in the script.
                string requestJS = "QBO_EMBEDDED_CALLBACKS['" + callbackName + "'].data();";
                logService.Debug("QBCefRenderProcessHandler::OnBeforeNavigation(), The JS request made to QBO is" + requestJS);
                // Asks the page's registered callback for its payload. Evaluation happens in the
                // main frame, whichever frame is navigating.
                bool retBool = browser.GetMainFrame().V8Context.TryEval(requestJS, out returninformation, out exx);
                string retString = retBool ? returninformation.GetStringValue() : null;
                logService.Debug("QBCefRenderProcessHandler::OnBeforeNavigation(), JS response for the request is" + retString);

                // A failed evaluation or a non-string result skips to the base handler, so that
                // navigation is not cancelled here.
                if (retBool && retString != null)
                {
                    // The payload string itself becomes the message name, so the browser process
                    // receives the page data as the name, with no arguments.
                    CefProcessMessage message = CefProcessMessage.Create(retString);
                    browser.SendProcessMessage(CefProcessId.Browser, message);
                    string successMessage = "QBO_EMBEDDED_CALLBACKS['" + callbackName + "'].success(\"success\");";
                    logService.Debug("QBCefRenderProcessHandler::OnBeforeNavigation(), The JS sucess message sent is" + successMessage);
                    // Tells the page its data was delivered. The result is only logged and does
                    // not change the return value.
                    bool successEvaluated = browser.GetMainFrame().V8Context.TryEval(successMessage, out returninformation, out exx);
                    string successResponse = successEvaluated ? returninformation.GetStringValue() : null;
                    if ((successEvaluated && successResponse != null))
                    {
                        logService.Debug("QBCefRenderProcessHandler::OnBeforeNavigation(), The success reponse is" + successResponse);
                    }
                    // Cancels the custom-scheme navigation once the payload has been forwarded.
                    return true;
                }
            }
            else if (request.Url != null && (request.Url.Contains(openCompanyURL) || request.Url.Contains(iamApplySwitchURL)) )
            {
                // The "switch_company" message carries the id at argument 0. It is sent only when
                // an id was found, and navigation goes on in both cases.
                string retstring = fetchCompanyIdFromUrl(request.Url);
                if (!string.IsNullOrEmpty(retstring))
                {
                    CefProcessMessage message = CefProcessMessage.Create("switch_company");
                    message.Arguments.SetString(0, retstring);
                    browser.SendProcessMessage(CefProcessId.Browser, message);
                }
            }
            else if(request.Url != null && request.Url.Contains(logoutURL))
            {
                // Logout is reported to the browser process and the page navigation is cancelled.
                CefProcessMessage message = CefProcessMessage.Create("logout");
                browser.SendProcessMessage(CefProcessId.Browser, message);
                return true;
            }
            else if (request.Url != null && !String.IsNullOrEmpty(clientLogoutURL) && request.Url.Contains(clientLogoutURL))
            {
                // The empty check in the condition matters because Contains with an empty pattern
                // is true for every URL. The message name is the config key's own name.
                CefProcessMessage message = CefProcessMessage.Create("QBO_CLIENT_LOGOUT_URL_PATTERN");
                browser.SendProcessMessage(CefProcessId.Browser, message);
                return true;
            }

            return base.OnBeforeNavigation(browser, frame, request, navigation_type, isRedirect);
        }

        /// <summary>
        /// Takes the dictionary at index 0 of the extra info and copies each key and string value
        /// into URLConfig. populateConfig must run after the copy, because it reads those entries.
        /// </summary>
        protected override void OnRenderThreadCreated(CefListValue extraInfo)
        {
            CefDictionaryValue d = extraInfo.GetDictionary(0);
            foreach(String key in d.GetKeys())
            {
                URLConfig.AddToMap(key, d.GetString(key));
            }

            populateConfig();
            base.OnRenderThreadCreated(extraInfo);
        }

        /// <summary>
        /// Each pattern is read from URLConfig and falls back to a fixed default when null or
        /// empty. The client-logout pattern has no default and is read only when its key exists.
        /// </summary>
        void populateConfig()
        {
            openCompanyURL = URLConfig.GetUrl("QBA_URL_OPEN_COMPANY");
            if(String.IsNullOrEmpty(openCompanyURL))
            {
                openCompanyURL = "openCompany?";
            }
            iamApplySwitchURL = URLConfig.GetUrl("QBO_URL_IAM_SWITCH");
            if(String.IsNullOrEmpty(iamApplySwitchURL))
            {
                iamApplySwitchURL = "iamapplyswitch?";
            }
            logoutURL = URLConfig.GetUrl("QBO_LOGOUT_URL_PATTERN");
            if(String.IsNullOrEmpty(logoutURL))
            {
                logoutURL = "login/logout";
            }
            // Because of this check, a missing key leaves clientLogoutURL empty, not null.
            if(URLConfig.isKeyPresent("QBO_CLIENT_LOGOUT_URL_PATTERN"))
            {
                clientLogoutURL = URLConfig.GetUrl("QBO_CLIENT_LOGOUT_URL_PATTERN");
            }
            companyIdKey = URLConfig.GetUrl("QBA_COMPANY_ID_KEY");
            if(String.IsNullOrEmpty(companyIdKey))
            {
                companyIdKey = "companyid";
            }
        }

        /// <summary>
        /// Example: for .../openCompany?companyid=123&amp;x=1, the query string is
        /// "companyid=123&amp;x=1" and the result is "123". When several parameters match, the last
        /// one wins. Parameters without "=" or with an empty value are skipped, and no match gives
        /// an empty string.
        /// </summary>
        string fetchCompanyIdFromUrl(string Url)
        {
            string ret = string.Empty;
            if(string.IsNullOrEmpty(Url))
            {
                return ret;
            }

            // With no '?', IndexOf gives -1, so position is 0 and the whole URL is scanned as the
            // query. When '?' is the last character, position equals the length; the substring
            // then starts one character back and yields "?", which matches nothing.
            int position = Url.IndexOf("?") + 1;
            string queryString = Url.Substring(position >= Url.Length ? Url.Length - 1 : position);
            if(string.IsNullOrEmpty(queryString))
            {
                return string.Empty;
            }

            foreach (String param in queryString.Split('&'))
            {
                // Only the text between the first and second '=' is used, so "companyid=a=b"
                // yields "a".
                String[] breakapart = param.Split(new char[] {'='});
                if (breakapart != null && breakapart.Length > 1)
                {
                    // Only the parameter name is lowercased, not the key it is compared with.
                    if (breakapart[0].ToLower().Equals(companyIdKey) && (breakapart[1].Length > 0))
                    {
                        ret = breakapart[1];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends "updatecompanyinfo" with the company dictionary at argument 0 and the user
        /// dictionary at argument 1. An exception thrown while building or sending, including one
        /// from the unprotected reads in GetCurrentCompanyInfo, goes to the exception handler
        /// instead of propagating.
        /// </summary>
        private static void SetCurrentCompanyAndUserInfo(CefBrowser browser)
        {
            try
            {
                CefDictionaryValue companyInfo = GetCurrentCompanyInfo(browser);
                CefDictionaryValue userInfo = GetCurrentUserInfo(browser);
                CefProcessMessage message = CefProcessMessage.Create("updatecompanyinfo");
                message.Arguments.SetDictionary(0, companyInfo);
                message.Arguments.SetDictionary(1, userInfo);
                browser.SendProcessMessage(CefProcessId.Browser, message);
            }
            catch(Exception ex)
            {
                 ExceptionHandlerQBOWinSubProc.HandleQBOWinSubProcException(ex, "QBCefRenderProcessHandler");
             
            }
        }

        /// <summary>
        /// Returns null when qbo.sku cannot be read. The properties read before the try block throw
        /// straight to the caller if a read fails. Those inside it are optional: a failure there
        /// keeps the properties already set and skips the rest of that block.
        /// </summary>
        private static CefDictionaryValue GetCurrentCompanyInfo(CefBrowser browser)
        {
            CefV8Exception exx = null;
            CefV8Value returninformation = CefV8Value.CreateString(String.Empty);
            browser.GetMainFrame().V8Context.TryEval("qbo.sku", out returninformation, out exx);
            if (returninformation == null)
                return null;
            if (exx != null)
                return null;

            CefDictionaryValue companyInfo = CefDictionaryValue.Create();
            companyInfo.SetBool("isSimpleStartSku", returninformation.GetValue("isSimpleStartSku").GetBoolValue());
            companyInfo.SetBool("isPlusSku", returninformation.GetValue("isPlusSku").GetBoolValue());
            companyInfo.SetBool("isPayrollSku", returninformation.GetValue("isPayrollSku").GetBoolValue());
            companyInfo.SetBool("isGlobalCompany", returninformation.GetValue("isGlobalCompany").GetBoolValue());
            companyInfo.SetBool("isBasicSku", returninformation.GetValue("isBasicSku").GetBoolValue());
            companyInfo.SetBool("isAccountantSku", returninformation.GetValue("isAccountantSku").GetBoolValue());
            companyInfo.SetString("name", returninformation.GetValue("name").GetStringValue());
            companyInfo.SetString("mnemonic", returninformation.GetValue("mnemonic").GetStringValue());

            try
            {
                // A failure on "id" leaves all four of these properties unset, while later ones
                // are still attempted outside the block.
                companyInfo.SetInt("id", returninformation.GetValue("id").GetIntValue());
                companyInfo.SetBool("isEligibleForDesktopImport", returninformation.GetValue("isEligibleForDesktopImport").GetBoolValue());
                companyInfo.SetBool("isClassicMigrator", returninformation.GetValue("isClassicMigrator").GetBoolValue());
                companyInfo.SetBool("isQBOLiteSku", returninformation.GetValue("isQBOLiteSku").GetBoolValue());
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBOWinSubProc.HandleQBOWinSubProcException(ex, "QBCefRenderProcessHandler");
            }

            // The same variable is reused for a second evaluation. qbo.isParentCompany is stored
            // under the key "IsAccountant".
            browser.GetMainFrame().V8Context.TryEval("qbo.isParentCompany", out returninformation, out exx);
            companyInfo.SetBool("IsAccountant", returninformation.GetBoolValue());


            return companyInfo;
        }

        /// <summary>
        /// Returns null if qbo.user or qbo.user.permissions cannot be read. An exception while
        /// copying fields goes to the exception handler, and the partly filled dictionary is
        /// returned.
        /// </summary>
        private static CefDictionaryValue GetCurrentUserInfo(CefBrowser browser)
        {
            CefDictionaryValue userInfo = CefDictionaryValue.Create();
            try
            {
                CefV8Exception exx = null;
                CefV8Value returninformation = CefV8Value.CreateString(String.Empty);
                browser.GetMainFrame().V8Context.TryEval("qbo.user", out returninformation, out exx);
                if (returninformation == null)
                    return null;
                if (exx != null)
                    return null;

                // These six user fields are copied before permissions are looked at.
                userInfo.SetString("authId", returninformation.GetValue("authId").GetStringValue());
                userInfo.SetBool("isAdmin", returninformation.GetValue("isAdmin").GetBoolValue());
                userInfo.SetBool("isMasterAdmin", returninformation.GetValue("isMasterAdmin").GetBoolValue());
                userInfo.SetString("id", returninformation.GetValue("id").GetStringValue());
                userInfo.SetString("agentId", returninformation.GetValue("agentId").GetStringValue());
                userInfo.SetString("roleType", returninformation.GetValue("roleType").GetStringValue());

                // Permission fields are copied only when the permissions property is an object.
                // Otherwise the dictionary holds only the six user fields.
                if (returninformation.GetValue("permissions").IsObject)
                {
                    exx = null;
                    CefV8Value permission = CefV8Value.CreateString(String.Empty);
                    // The permissions are read through a separate evaluation of
                    // qbo.user.permissions rather than from the object already in hand.
                    browser.GetMainFrame().V8Context.TryEval("qbo.user.permissions", out permission, out exx);
                    if (permission == null)
                        return null;
                    if (exx != null)
                        return null;

                    userInfo.SetString("accountingPermission", permission.GetValue("accountingPermission").GetStringValue());
                    userInfo.SetString("companyInformationPermission", permission.GetValue("companyInformationPermission").GetStringValue());
                    userInfo.SetString("manageClientsPermission", permission.GetValue("manageClientsPermission").GetStringValue());
                    userInfo.SetString("subscriptionAndBillingPermission", permission.GetValue("subscriptionAndBillingPermission").GetStringValue());
                    userInfo.SetString("userManagementPermission", permission.GetValue("userManagementPermission").GetStringValue());
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerQBOWinSubProc.HandleQBOWinSubProcException(ex, "QBCefRenderProcessHandler");
            }
            return userInfo;
        }

        /// <summary>
        /// Returns the value of the "&amp;cmd=" or "?v=" parameter up to the next '&amp;', or the
        /// rest of the URL if no '&amp;' follows. The info name is matched ignoring case, and any
        /// other name gives an empty string. Example: for x?v=3&amp;cmd=open&amp;y=1, "command"
        /// gives "open" and "version" gives "3".
        /// </summary>
        string GetInfoFromUrl(string url, string info)
        {
            /*NOTE: The a non-null value should be returned in case of exceptions*/
            string ret = String.Empty;
            if ((String.IsNullOrEmpty(info)) || (String.IsNullOrEmpty(url)))
            {
                return ret;
            }

            /*the description of the API command is present after the substring "&cmd="*/
            if (String.Equals(info, "command", StringComparison.OrdinalIgnoreCase))
            {
                // The marker must start after index 0. A URL without it leaves the result empty.
                if (url.IndexOf("&cmd=") > 0)
                {
                    // The end '&' is searched from "cmd=", one past the marker's own '&', so that
                    // '&' is not found again. The length is that end minus the value's start
                    // (marker position plus 5).
                    if (url.IndexOf('&', url.IndexOf("cmd=")) > 0)
                    {
                        ret = url.Substring(url.IndexOf("&cmd=") + 5, url.IndexOf('&', url.IndexOf("cmd=")) - (url.IndexOf("&cmd=") + 5));
                    }
                    else
                    {
                        ret = url.Substring(url.IndexOf("&cmd=") + 5);
                    }
                }
            }
            /*The version is present after "?v=" for our custom request handler*/
            else if (String.Equals(info, "version", StringComparison.OrdinalIgnoreCase))
            {
                // The marker must start after index 0. A URL without it leaves the result empty.
                if (url.IndexOf("?v=") > 0)
                {
                    // The search starts at the marker's '?', which is not '&', so the first '&'
                    // after it ends the value.
                    if (url.IndexOf('&', url.IndexOf("?v=")) > 0)
                    {
                        ret = url.Substring(url.IndexOf("?v=") + 3, url.IndexOf('&', url.IndexOf("?v=")) - (url.IndexOf("?v=") + 3));
                    }
                    else
                    {
                        ret = url.Substring(url.IndexOf("?v=") + 3);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls on the analytics page are handled first, and the same message object is returned
        /// to the browser process. All other messages are dispatched by name; most run script in
        /// the main frame, and some reply with a message of their own. Unknown names are only
        /// logged. Every non-tracking path ends by returning the base handler's result.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            CefV8Exception exx;
            CefV8Value returninformation = CefV8Value.CreateString("");
            if (ExecuteTrackingJavascriptCall(browser, message))
            {
                /*Sending back the message so that the guestEvaluateJavascript return function is invoked*/
                browser.SendProcessMessage(CefProcessId.Browser, message);
                return true;
            }
            switch (message.Name)
            {
                case "main":
                    // Stores the name "main" itself. Like reportWindow, it only affects V8
                    // contexts created after this message.
                    windowName = message.Name;
                    break;

                case "reportWindow":
                    reportWindow = true;
                    break;

                case "showSpinner":
                    {
                        // The two spinner messages differ only in the first argument, true to show
                        // and false to hide.
                        string javascriptToExecute = "qbo.embeddedController.showSpinner(true, true);";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "hideSpinner":
                    {
                        string javascriptToExecute = "qbo.embeddedController.showSpinner(false, true);";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "inject_login":
                    {
                       
                        // Binds the remember-me checkbox to QBOMacApp.rememberMe, which
                        // OnContextCreated installs on the page's global object.
                        string changeCheckBox = @"$('#ius-remember').change(function() {
            QBOMacApp.rememberMe($(this).is(':checked'));
        });";
                        ExecuteJavaScript(browser, changeCheckBox);

                        // An empty or missing remembered user skips the fill step. The checkbox
                        // binding above still runs.
                        string rememberedUser = message.Arguments.GetString(0);
                        if (!string.IsNullOrEmpty(rememberedUser))
                        {
                            // Fills the user id only on the first injection into the page, and
                            // only when the field is empty. QBOMacApp.firstLoad records that the
                            // step ran, so later injections leave the field alone.
                            string javascriptToExecute = @"
                                                if(typeof QBOMacApp.firstLoad === 'undefined')
                                                {
                                                      if($('#ius-userid').val().length === 0) 
                                                      {
                                                            $('#ius-userid').val('" + EscapeJavaScriptString(rememberedUser) + @"');
                                                      }
                                                      QBOMacApp.firstLoad = true;
                                                }
                                                
                                          ";

                            ExecuteJavaScript(browser, javascriptToExecute);
                        }
                        break;
                    }
                case "ChangeWindowTitleForAutomation":
                    {
                        // The title is escaped because it is placed inside a single-quoted script
                        // string.
                        string javascriptToExecute = "document.title='"+EscapeJavaScriptString(message.Arguments.GetString(0))+"'";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "contentTitle":
                    {
                        string javascriptToExecute = "qbo.embeddedController.contentTitle(false)";
                        // Replies with "contentTitle" carrying the title at argument 0. Nothing is
                        // sent if the script returned no value or an empty string.
                        ExecuteJavaScript(browser, javascriptToExecute, out returninformation, out exx);
                        string retString = returninformation != null ? returninformation.GetStringValue() : null;
                        if (String.IsNullOrEmpty(retString))
                            break;
                        CefProcessMessage contnetTitleMessage = CefProcessMessage.Create("contentTitle");
                        contnetTitleMessage.Arguments.SetString(0, retString);
                        browser.SendProcessMessage(CefProcessId.Browser, contnetTitleMessage);
                        break;
                    }
                case "disable_dirty_check":
                    {
                        string javascriptToExecute = "qbo.embeddedController.setDirtyEnabled(false)";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "enable_dirty_check":
                    {
                        string javascriptToExecute = "qbo.embeddedController.setDirtyEnabled(true)";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                // Both names ask whether the active view has unsaved changes. A clean view, or a
                // check that returns no value, gets the original message echoed back, and a dirty
                // view gets no reply. For "IsWindowDirty", the spinner is hidden and the dirty
                // dialog is shown, with a callback that turns dirty checking off. The silent
                // variant does nothing more.
                case "IsWindowDirty":
                case "IsWindowDirtySilentCheck":
                    {

                        string dirtyJavascriptToExecute = "qbo.embeddedController.isActiveViewDirty();";
                        string spinnerJavascriptToExecute = "qbo.embeddedController.showSpinner(false);";
                        browser.GetMainFrame().V8Context.TryEval(dirtyJavascriptToExecute, out returninformation, out exx);
                        bool isdirty = false;

                        if (returninformation != null)
                        {
                            isdirty = returninformation.GetBoolValue();
                        }

                        if (isdirty == false)
                        {
                            browser.SendProcessMessage(CefProcessId.Browser, message);
                            break;
                        }

                        // Show Dirty alert
                        if (message.Name.Equals("IsWindowDirty"))
                        {
                            dirtyJavascriptToExecute = "qbo.embeddedController.showDirtyDialog(function (){qbo.embeddedController.setDirtyEnabled(false);})";
                            // Both statements run in one evaluation, hiding the spinner before the
                            // dialog opens.
                            ExecuteJavaScript(browser, spinnerJavascriptToExecute + dirtyJavascriptToExecute);
                        }
                        break;

                    }
                case "injectJSAndInitializeLocale":
                    {
                        // The route wrapper is installed before the locale request, and both act
                        // on the page currently loaded.
                        injectJs(browser);
                        initializeCompanyLocale(browser);
                        break;
                    }
                case "hide_logo":
                    {
                        // Removes the logo element from the page through jQuery, with no reply.
                        ExecuteJavaScript(browser, "$('.app-logo').remove();");
                        break;
                    }
                case "global_action":
                    {
                        string javascriptToExecute = "qbo.embeddedController.globalAction('" + EscapeJavaScriptString(message.Arguments.GetString(0)) + "');";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "subscription":
                    {
                        string ecRouteToExecute = "qbo.embeddedController.route('billing')";
                        ExecuteJavaScript(browser, ecRouteToExecute);
                        break;
                    }
                case "soft_refresh":
                    {
                        // The reset runs only when the view is not dirty, so a dirty view keeps
                        // its state.
                        string javascriptToExecute = "if(!qbo.embeddedController.isActiveViewDirty())qbo.embeddedController.resetActiveView()";
                        ExecuteJavaScript(browser, javascriptToExecute);
                        break;
                    }
                case "SetCompanyAndUserInfo":
                    {
                        // Builds and sends the company and user dictionaries, and never replies
                        // under this message's own name.
                        SetCurrentCompanyAndUserInfo(browser);
                        break;
                    }
                case "performVOSwitch":
                    {
                        CefV8Value returnValue = CefV8Value.CreateString("");
                        // The static QBCefV8Handler.args value is placed inside the call
                        // parentheses as script text, not quoted.
                        string javascript = "qbo.embeddedController.switchVOContext("+QBCefV8Handler.args+")";
                        ExecuteJavaScript(browser, javascript);
                        break;
                    }
                case "route":
                    {
                        // The route name comes from argument 0 and is escaped for the
                        // single-quoted string.
                        string ecRouteToExecute = "qbo.embeddedController.route('" + EscapeJavaScriptString(message.Arguments.GetString(0)) + "')";
                        ExecuteJavaScript(browser, ecRouteToExecute);
                        break;
                    }
                case "show_lightbox":
                    {
                        // Argument 0 is escaped and passed as the single-quoted argument to
                        // openWhiteBox.
                        string javaScript = "qbo.embeddedController.openWhiteBox('" + EscapeJavaScriptString(message.Arguments.GetString(0)) + "')";
                        ExecuteJavaScript(browser, javaScript);
                        break;
                    }
                case "qbo_trowser_action_save":
                    {
                        // Argument 0 is escaped and passed as the single-quoted action name.
                        string javaScript = "qbo.embeddedController.trowserAction('" + EscapeJavaScriptString(message.Arguments.GetString(0)) + "')";
                        ExecuteJavaScript(browser, javaScript);
                        break;
                    }
                case "canHandleAction":
                    {
                        // Each action is checked in turn, and its result is stored at the same
                        // index. The reply therefore carries four booleans, from index 0 for
                        // trowserPrint to 3 for trowserSaveSend.
                        string[] actions = { "trowserPrint:", "trowserSaveClose:", "trowserSaveNew:", "trowserSaveSend:" };
                        CefProcessMessage canHandleActionMessage = CefProcessMessage.Create("canHandleAction");
                        bool result = false;
                        for (int i = 0; i < actions.Length; i++)
                        {
                            string javaScript = "qbo.embeddedController.canHandleAction('" + actions[i] + "')";
                            ExecuteJavaScript(browser, javaScript, out  returninformation, out  exx);
                            // A failed evaluation that leaves no value counts as false for that
                            // action.
                            result = returninformation != null && returninformation.GetBoolValue();
                            canHandleActionMessage.Arguments.SetBool(i, result);
                        }
                        browser.SendProcessMessage(CefProcessId.Browser, canHandleActionMessage);
                        break;
                    }
                default:
                    logService.Debug("QBCefRenderProcessHandler::OnProcessMessageReceived(), Unknown JS message:" + message.Name);
                    break;
            }

            return base.OnProcessMessageReceived(browser, sourceProcess, message);
        }

        /// <summary>
        /// Backslashes are escaped first, so the backslashes added for quotes and line breaks are
        /// not doubled. Example: a\b'c becomes a\\b\'c. The result is meant for single-quoted
        /// script strings only. Null is returned unchanged, and concatenating it adds nothing.
        /// </summary>
        static string EscapeJavaScriptString(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Saves the page's original route function as tempRoute and replaces route with a wrapper.
        /// When the view is dirty and not loading, the wrapper shows the dirty dialog and passes it
        /// a callback that calls the saved route with the stored target. Otherwise, or when the
        /// checks are missing or throw, the original route runs at once.
        /// </summary>
        void injectJs(CefBrowser browser)
        {
            /*Inject JS to check and take approprite action during route operation*/
            string javascriptToExecute = @"
                            qbo.embeddedController.tempRoute = qbo.embeddedController.route;
                            qbo.embeddedController.route = function(a)
                            {
	                            qbo.embeddedController.temp = a;
	                            try
	                            {
		                            if(typeof(qbo.embeddedController.isActiveViewDirty) === 'function' &&  typeof(qbo.embeddedController.isLoading) === 'function')
		                            {
			                            if(qbo.embeddedController.isActiveViewDirty() && !qbo.embeddedController.isLoading())
			                             qbo.embeddedController.showDirtyDialog(function(){qbo.embeddedController.tempRoute(qbo.embeddedController.temp);}); 
			                            else qbo.embeddedController.tempRoute(a);
		                            }
		                            else qbo.embeddedController.tempRoute(a);
	                            }
	                            catch(err)
	                            {
		                            qbo.embeddedController.tempRoute(a);	
	                            }
                            }";
            ExecuteJavaScript(browser, javascriptToExecute);
        }

        /// <summary>
        /// Reads qbo.companyL10nAttribs and sends "UpdateLocaleInfo" with its locale string, or an
        /// empty string when the object has no locale. On a failed evaluation, a missing result or
        /// a V8 exception, it only logs a warning. The elapsed time is logged in both cases.
        /// </summary>
        void initializeCompanyLocale(CefBrowser browser)
        {
            Stopwatch watch = TimeLog.StartWatch();
            bool retBool = true;
            CefV8Exception qboException = null;
            CefV8Value returninformation = CefV8Value.CreateString(String.Empty);

            retBool = ExecuteJavaScript(browser, "qbo.companyL10nAttribs", out returninformation, out qboException);
            if (retBool == false || returninformation == null || qboException != null)
            {
                logCompanyLocaleErrorMessage(retBool, qboException, returninformation);
            }
            else
            {
                string companyLocale = string.Empty;
                // A result object without a locale property still leads to a message, with an
                // empty string at argument 0.
                CefV8Value locale = returninformation.GetValue("locale");
                if (locale != null)
                {
                    companyLocale = locale.GetStringValue();
                }

                CefProcessMessage message = CefProcessMessage.Create("UpdateLocaleInfo");
                message.Arguments.SetString(0, companyLocale);
                browser.SendProcessMessage(CefProcessId.Browser, message);
            }
            TimeLog.StopAndLogWatch(watch, "QBCefRenderProcessHandler.initializeCompanyLocale");
        }

        /// <summary>
        /// Logs whatever locale the result object holds, which covers an evaluation that reported
        /// an exception but still returned a value. With no result object, concatenating the null
        /// adds empty text.
        /// </summary>
        private void logCompanyLocaleErrorMessage(bool retBool, CefV8Exception qboException, CefV8Value companyLocale)
        {
            string qboExceptionMessage = qboException == null ? string.Empty : qboException.Message;
            if (companyLocale != null)
            {
                string retString = string.Empty;
                CefV8Value locale = companyLocale.GetValue("locale");
                if (locale != null)
                {
                    retString = locale.GetStringValue();
                }
                logService.Warn("QBCefRenderProcessHandler::initializeCompanyLocale(), Getting Locale Failed; return=" + retBool + ", companyLocale=" + retString + ", qboException=" + qboExceptionMessage);
            }
            else
            {
                logService.Warn("QBCefRenderProcessHandler::initializeCompanyLocale(), Getting Locale Failed; return=" + retBool + ", companyLocale=" + companyLocale + ", qboException=" + qboExceptionMessage);
            }
        }

        /// <summary>
        /// Discards the result and exception and reports only whether evaluation succeeded. Both
        /// overloads evaluate in the main frame's context, not in any subframe.
        /// </summary>
        bool ExecuteJavaScript(CefBrowser browser, String javascript)
        {
            CefV8Exception exx;
            CefV8Value returninformation = CefV8Value.CreateString("");
            return browser.GetMainFrame().V8Context.TryEval(javascript, out returninformation, out exx);
        }

        bool ExecuteJavaScript(CefBrowser browser, String javascript, out CefV8Value returninformation, out CefV8Exception exx)
        {
            return browser.GetMainFrame().V8Context.TryEval(javascript, out returninformation, out exx);
        }
        /// <summary>
        /// Runs for each new V8 context and builds a global QBOMacApp object with nine functions,
        /// all backed by one new QBCefV8Handler. The handler receives the windowName and
        /// reportWindow values current at this moment.
        /// </summary>
        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            CefV8Value global = context.GetGlobal();
            CefV8Value qboappobjectcontroller;
            // Create the "QBOMacApp" object and set it as a property of the global object.
            qboappobjectcontroller = CefV8Value.CreateObject(null);
            // Created before any function is bound, because every CreateFunction call below needs
            // it.
            handler = new QBCefV8Handler(browser, windowName, reportWindow);
            global.SetValue("QBOMacApp", qboappobjectcontroller, CefV8PropertyAttribute.None);
            // Create the "canHandleViewRequest" function and set it as a property of the "QBOMacApp" object.
            qboappobjectcontroller.SetValue("canHandleViewRequest", CefV8Value.CreateFunction("canHandleViewRequest", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("isWindowDetached", CefV8Value.CreateFunction("isWindowDetached", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("isWindowReport", CefV8Value.CreateFunction("isWindowReport", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("signOut", CefV8Value.CreateFunction("signOut", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("quit", CefV8Value.CreateFunction("quit", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("switchVOContext", CefV8Value.CreateFunction("switchVOContext", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("rememberMe", CefV8Value.CreateFunction("rememberMe", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("supportsNewWindow", CefV8Value.CreateFunction("supportsNewWindow", handler), CefV8PropertyAttribute.None);
            qboappobjectcontroller.SetValue("openNewWindow", CefV8Value.CreateFunction("openNewWindow", handler), CefV8PropertyAttribute.None);
        }

        /// <summary>
        /// Returns true only on the analytics page, where each argument is run as script except
        /// "close_webview_msg", which reaches the host with the echo in OnProcessMessageReceived.
        /// </summary>
        private bool ExecuteTrackingJavascriptCall(CefBrowser browser, CefProcessMessage message)
        {
            // isContextUpdated reflects only the last argument executed, so the Info entry is
            // written only when that last one fails. A "close_webview_msg" argument is skipped and
            // still leads to a true result.
            try
            {
                bool isContextUpdated = true;
                string javascriptToExecute = string.Empty;

                // The main frame is read three times here, once for each part of the check.
                if (browser.GetMainFrame() != null && browser.GetMainFrame().Url != null && browser.GetMainFrame().Url.Contains("simbaAnalytics.html"))
                {
                    for (int i = 0; i < message.Arguments.Count; i++)
                    {
                        // Each argument is taken as a string of script and run in order, from
                        // index 0 upward.
                        javascriptToExecute = message.Arguments.GetString(i);
                        if (!javascriptToExecute.Equals("close_webview_msg"))
                        {
                            isContextUpdated = ExecuteJavaScript(browser, javascriptToExecute);
                        }
                    }

                    if (!isContextUpdated)
                    {
                        logService.Info("QBCefRenderProcessHandler::ExecuteTrackingJavascriptCall(), Tracking Failed");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // On any exception, the message is not treated as a tracking call and goes on to
                // the normal dispatch by name.
                ExceptionHandlerQBOWinSubProc.HandleQBOWinSubProcException(ex, "QBCefRenderProcessHandler");
            }
            return false;
        }
    }
}

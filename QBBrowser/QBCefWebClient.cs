/*
 * Acts as the CEF client for one QBCefBrowser: it gives CEF a fixed set of handlers and turns
 * process messages from the renderer into notifications on the shared message provider. Messages
 * with a known name are handled by that name, mostly by copying their arguments into a
 * BrowserProcessMessage or a more specific message. Any other name is parsed as JSON. A JSON name
 * with a "message" key is sorted by its text in HandleRenderProcessMessage, and one with a "path"
 * key opens a child window. The company and user update also writes the static CurrentCompanyInfo
 * and CurrentUserInfo before it notifies, and it can send a route message back to the renderer.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Xilium.CefGlue;
using Intuit.FenriVex.BizLogic.Authentication;
namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal class QBCefWebClient : CefClient
    {
        /// <summary>
        /// JSON keys looked up in message names that match none of the fixed names in
        /// OnProcessMessageReceived.
        /// </summary>
        private const string _message = "message";
        private const string _path = "path";
        private const string _title = "title";
        private const string _type = "type";
        private const string _properties = "properties";
        /// <summary>
        /// Values of the "message" entry that HandleRenderProcessMessage acts on; its other cases
        /// use literal strings in the switch.
        /// </summary>
        private const string QBO_Session_Expire = "session_expired";
        private const string QBO_Page_Ready = "page-ready";
        private const string QBO_Trowser_Will_Hide = "trowser-will-hide";
        private const string QBO_Show_Pdf_Dialog = "show-pdf-dialog";
        private const string QBO_Show_Dirty_Continued = "show-dirty-continued";
        private const string QBO_Mac_Route = "qbo-mac-route";
        private readonly QBCefBrowser _core;
        private readonly QBCefWebClientDownloadHandler _cefWebClientDownloadHandler;
        private readonly QBCefWebLifeSpanHandler _lifeSpanHandler;
        private readonly QBCefWebRequestHandler _requestHandler;
        private readonly QBCefWebKeyBoardEventHandler _keyBoardHandler;
        private readonly QBCefDragHandler dragHandler;
        private readonly QBCefWebContextMenuHandler contextMenuHandler;
        private readonly QBCefWebJSDialogHandler jsDialogHandler;
        private readonly QBCefLoadHandler loadHandler;
        private readonly QBCefDialogHandler dialogHandler;
        private readonly QBCefWebDisplayHandler displayHandler;
        private readonly QBCefFocusHandler focusHandler;
        private readonly ILogService logService = new FileLogService(typeof(QBCefWebClient));
        private IMessageProvider _messageProvider;
        private Dictionary<ShowChildWindowMessage, string> detachedChildWindows = new Dictionary<ShowChildWindowMessage, string>();

        /// <summary>
        /// Each handler is built once here, and its Get...Handler override returns that same
        /// instance, so any state a handler keeps lasts as long as this client. The request and
        /// load handlers receive the same message provider as this client.
        /// </summary>
        public QBCefWebClient(QBCefBrowser core, IMessageProvider msgProvider)
            : base()
        {
            _core = core;
            _cefWebClientDownloadHandler = new QBCefWebClientDownloadHandler();
            _messageProvider = msgProvider;
            _lifeSpanHandler = new QBCefWebLifeSpanHandler(_core);
            _requestHandler = new QBCefWebRequestHandler(_messageProvider, _core);
            _keyBoardHandler = new

                QBCefWebKeyBoardEventHandler(_core);
            dragHandler = new QBCefDragHandler();
            contextMenuHandler = new QBCefWebContextMenuHandler(_core);
            jsDialogHandler = new QBCefWebJSDialogHandler(_core);
            dialogHandler = new QBCefDialogHandler(_core);
            displayHandler = new QBCefWebDisplayHandler(_core);
            loadHandler = new QBCefLoadHandler(_messageProvider, _core);
            
            this.focusHandler = new QBCefFocusHandler(_core);
        }

        protected override CefFocusHandler GetFocusHandler()
        {
            return focusHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            return loadHandler;
        }

        protected override CefDownloadHandler GetDownloadHandler()
        {
            return _cefWebClientDownloadHandler;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return _lifeSpanHandler;
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            return _requestHandler;
        }

        protected override CefKeyboardHandler GetKeyboardHandler()
        {
            return _keyBoardHandler;
        }

        protected override CefDragHandler GetDragHandler()
        {
            return dragHandler;
        }

        protected override CefContextMenuHandler GetContextMenuHandler()
        {
            return contextMenuHandler;
        }

        protected override CefJSDialogHandler GetJSDialogHandler()
        {
            return jsDialogHandler;
        }

        protected override CefDialogHandler GetDialogHandler()
        {
            return dialogHandler;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            return displayHandler;
        }

        private string fetchCompanyIdFromUrl(string Url)
        {
            string sRet = string.Empty;
            if (string.IsNullOrEmpty(Url))
            {
                return sRet;
            }
            // With no "?", IndexOf gives -1, so start is 0 and the whole URL is scanned as the
            // query. A "?" as the last character makes start equal the length; the Substring then
            // takes only that "?", which has no pairs, so the result is empty.
            int start = Url.IndexOf("?") + 1;
            string query = Url.Substring(start >= Url.Length ? Url.Length - 1 : start);
            if (string.IsNullOrEmpty(query))
            {
                return string.Empty;
            }
            string[] queryPairs = query.Split('&');
            if (queryPairs != null)
            {
                foreach (var item in queryPairs)
                {
                    var tempPair = item.Split('=');
                    // Pairs without "=" or with an empty value are skipped. A value that itself
                    // holds "=" is cut at it, e.g. "companyid=a=b" yields "a".
                    if (tempPair != null && tempPair.Length > 1)
                    {
                        if (tempPair[0].ToLower().Equals(string.IsNullOrEmpty(URLConfig.GetUrl("QBA_COMPANY_ID_KEY")) ? "companyid" : URLConfig.GetUrl("QBA_COMPANY_ID_KEY")) && tempPair[1].Length > 0)
                        {
                            sRet = tempPair[1];
                        }
                    }
                }
            }
            return sRet;
        }

        /// <summary>
        /// Reads one string from a top-level entry. If that entry holds a "properties" object, it
        /// returns the member named by memberName, or empty when no properties object has it. Otherwise
        /// it returns the entry's own value. The cast throws when the value is not a string.
        /// </summary>
        private string ParseJson(JsonValue json, string keyobject, string memberName)
        {
            string retvalue = string.Empty;
            // The filtered object holds only the entry named keyobject, so the properties branch
            // runs only when keyobject is "properties". For any other key, memberName is not used
            // and the entry's own value is returned.
            var jValue = new JsonObject(json.Where(entry => entry.Key == keyobject));
            if(jValue.ContainsKey(_properties))
            {
                // With keyobject "properties", the one value present is the properties object
                // itself, so it is chosen if it contains memberName.
                var jsObj = jValue.Values.Where(entry => entry.ContainsKey(memberName)).FirstOrDefault();
                if (jsObj != null)
                {
                    var member = jsObj.Where(entry => entry.Key == memberName).First();
                    retvalue = (string)member.Value;
                }
            }
            else
            {
                // First throws when json has no entry named keyobject.
                retvalue = (string)jValue.Where(entry => entry.Key == keyobject).First().Value;
            }

            return retvalue;
        }

        /// <summary>
        /// Fixed names are matched first and return true once handled. Any other name, and an
        /// sc_call whose handling throws, falls through to be parsed as JSON and then returns the
        /// base class result.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess,
                                                         CefProcessMessage response)
        {
            switch (response.Name)
            {
                case "rememberMe":
                    {
                        // Stores argument 0 as the stay-signed-in choice; nothing is notified.
                        UserInfo.IsStaySignedInRequested = response.Arguments.GetBool(0);
                        return true;
                    }
                case "sc_call":
                    {
                        try
                        {
                            if (response.Arguments.Count > 0)
                            {
                                // Every argument equal to close_webview_msg sends its own
                                // CloseWebViewMessage, so two such arguments notify twice; other
                                // arguments are ignored.
                                for (int i = 0; i < response.Arguments.Count; i++)
                                {
                                    var argument = response.Arguments.GetString(i);
                                    if ("close_webview_msg".Equals(argument))
                                    {
                                        var closeMessage = new CloseWebViewMessage();
                                        if (_messageProvider != null)
                                        {
                                            _messageProvider.Notify(closeMessage);
                                        }
                                    }
                                }
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // The error goes to the shared handler, and control leaves the switch
                            // for the JSON path below.
                            ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebClient");
                        }
                        break;
                    }
                case "updatecompanyinfo":
                    {
                        // Argument 0 carries the company fields and argument 1 the user fields.
                        // Both are stored before the notification, so listeners read the new
                        // values.
                        var companyInfo = response.Arguments.GetDictionary(0);
                        UpdateCurrentCompanyInfo(companyInfo, browser);
                        
                        var userInfo = response.Arguments.GetDictionary(1);
                        UpdateCurrentUserInfo(userInfo, browser);

                        SendBrowserProcessMeesageNotification(response);
                        return true;
                    }
                case "window_create":
                    {
                        // Argument 0 is a path joined to the base URI without cluster info, and
                        // the child window is flagged as an in-app call.
                        string url = UserInfo.GetBaseUriWithoutClusterInfo() + response.Arguments.GetString(0);
                        if (!string.IsNullOrEmpty(url))
                        {
                            ShowChildWindowMessage _childwindowmessage = new ShowChildWindowMessage();
                            _childwindowmessage.Message = url;
                            _childwindowmessage.isIntuitNativeCall = true;
                            _messageProvider.Notify(_childwindowmessage);

                        }
                        return true;
                    }
                // These names carry no data; only the name is forwarded.
                case "IsWindowDirty":
                case "IsWindowDirtySilentCheck":
                case "QBO_CLIENT_LOGOUT_URL_PATTERN":
                    {
                        BrowserProcessMessage request = new BrowserProcessMessage(_core);
                        request.MessageName = response.Name;
                        _messageProvider.Notify(request);
                        return true;
                    }
                // These names forward argument 0 as a string in MessageData.
                case "contentTitle":
                case "logout":
                case "switch_company":
                case "URLs Visited":
                case "UpdateLocaleInfo":
                    {
                        BrowserProcessMessage request = new BrowserProcessMessage(_core);
                        request.MessageName = response.Name;
                        request.MessageData = response.Arguments.GetString(0);
                        _messageProvider.Notify(request);
                        return true;
                    }

                case "switchVOContext":
                    {
                        // Argument 0 is a JSON object whose "href" becomes the switch URL; the
                        // realm id is read from that URL's query by fetchCompanyIdFromUrl.
                        var switchURL = response.Arguments.GetString(0);
                        var switchCompanyMessage = new SwitchCompanyMessage("CloseWindowsAndSwitch");
                        var urlDic = JsonValue.Parse(switchURL);
                        var URL = (string)urlDic.ValueOrDefault("href");
                        var companyId = fetchCompanyIdFromUrl((string)urlDic.ValueOrDefault("href"));
                        switchCompanyMessage.RealmId = companyId;
                        switchCompanyMessage.SwitchURL = URL;
                        _messageProvider.Notify(switchCompanyMessage);
                        return true;
                    }

                case "canHandleAction":
                    {
                        // Arguments map by position to these commands, e.g. arguments true, false
                        // give trowserPrint: true and trowserSaveClose: false.
                        string[] commands = new string[] { "trowserPrint:", "trowserSaveClose:", "trowserSaveNew:", "trowserSaveSend:" };
                        Dictionary<string, bool> dict = new Dictionary<string, bool>();

                        for (int i = 0; i < response.Arguments.Count; ++i)
                            dict.Add(commands[i], response.Arguments.GetBool(i));

                        // Unlike the other branches, this message is built without the browser
                        // core.
                        BrowserProcessMessage request = new BrowserProcessMessage();
                        request.MessageName = response.Name;
                        request.Message = dict;
                        _messageProvider.Notify(request);
                        return true;
                    }

                default:
                    break;
            }

            // An unmatched name is itself read as JSON text. When both keys appear, the "message"
            // key is checked first and wins over "path".
            var json = JsonValue.Parse(response.Name);

            if (json.ContainsKey(_message))
            {
                HandleRenderProcessMessage(browser, json);
            }
            else if (json.ContainsKey(_path))
            {
                // Neither "path" nor "type" is "properties", so ParseJson returns their raw
                // strings here and _title is not used.
                var href = ParseJson(json, _path, _title);
                var windowTitle = ParseJson(json, _type, _title);
                // Upper-cases the first letter before the window-title lookup, e.g. type "invoice"
                // becomes "Invoice".
                windowTitle = char.ToUpper(windowTitle[0]) + windowTitle.Substring(1);

                var message = new ShowChildWindowMessage();
                message.isIntuitNativeCall = true;
                // Any href containing "report" keeps its query and is marked as a detached report
                // window.
                if (!href.Contains("report"))
                {
                    // For non-report links containing the new-window key, the query is cut off. A
                    // link without "?" is kept whole.
                    string childSearchKey = URLConfig.GetUrl("newWindowSearchURL");
                    if (string.IsNullOrEmpty(childSearchKey))
                    {
                        childSearchKey = "newWindow";
                    }
                    if (href.Contains(childSearchKey))
                    {
                        var queryStart = href.IndexOf("?");
                        if (queryStart >= 0)
                            href = href.Substring(0, queryStart);
                    }
                }
                else
                {
                    message.isReportDetachedWindow = true;
                }
                message.WindowTitle = QBWindowTitle.Instance.GetQBWindowTitle(windowTitle, string.Empty);
                // Example: href "invoice?txnId=5" without the new-window key becomes the base URI
                // followed by "/app/invoice?txnId=5".
                message.Message = UserInfo.GetBaseUriWithoutClusterInfo() + "/app/" + href;
                _messageProvider.Notify(message);
            }

            // The base result is returned whether or not a render message or child window was
            // sent.
            return base.OnProcessMessageReceived(browser, sourceProcess, response);
        }

        /// <summary>
        /// Dispatches on the "message" text; texts not listed below are logged and then dropped.
        /// Each handled case sends one BrowserProcessMessage named after the text.
        /// </summary>
        private void HandleRenderProcessMessage(CefBrowser browser, JsonValue json)
        {
            // Reads json["message"] directly as a string; _title plays no part for this key.
            var messageValue = ParseJson(json, _message, _title);

            logService.Debug("QBCefWebClient::OnProcessMessageReceived(), Parsing response, QBO message received is " + messageValue);
            switch (messageValue)
            {
                // Lifecycle notices that are forwarded with no data.
                case QBO_Session_Expire:
                case QBO_Trowser_Will_Hide:
                case "trowser-did-hide":
                case "trowser-will-show":
                case "trowser-did-show":
                case QBO_Show_Dirty_Continued:
                case "embedded-controller-did-initialize":
                case "trowser-data-changed":
                case "show-dirty-cancelled":
                    {
                        var request = new BrowserProcessMessage(_core);
                        request.MessageName = messageValue;
                        request.MessageData = null;
                        _messageProvider.Notify(request);
                        return;
                    }
                case QBO_Page_Ready:
                    {
                        var isNewRequested = false;
                        // The title comes from properties.title, but an Employees page gets a
                        // fixed title. The main frame URL is matched against the configured
                        // employeesUrlPattern, or "/app/employees" by default, and the title then
                        // becomes the configured employeesTitle or "Employees".
                        var windowTitle = ParseJson(json, _properties, _title);
                        var employeesUrlPatern = URLConfig.GetUrl("employeesUrlPattern");
                        if (browser != null)
                        {
                            var url = browser.GetMainFrame().Url;
                            var employeesUrlPattern = !string.IsNullOrEmpty(employeesUrlPatern) ? employeesUrlPatern : "/app/employees";
                            if (url.Contains(employeesUrlPattern))
                            {
                                windowTitle = string.IsNullOrEmpty(URLConfig.GetUrl("employeesTitle")) ? "Employees" : URLConfig.GetUrl("employeesTitle");
                            }
                        }
                        var isnewKeyValue = ParseJson(json, _properties, "isNew");
                        // Any non-empty isNew other than the exact text "false" counts as a new
                        // page, e.g. "true" or "False".
                        if (!string.IsNullOrEmpty(isnewKeyValue) && !isnewKeyValue.Equals("false"))
                        {
                            isNewRequested = true;
                        }

                        var request = new BrowserProcessMessage(_core);
                        request.MessageName = messageValue;
                        request.MessageData = windowTitle;
                        request.IsNewPage = isNewRequested;
                        _messageProvider.Notify(request);
                        return;
                    }

                case QBO_Show_Pdf_Dialog:
                    {
                        // Forwards properties.url, which is empty when properties has no url
                        // member.
                        var url = ParseJson(json, _properties, "url");

                        var request = new BrowserProcessMessage(_core);
                        request.MessageName = messageValue;
                        request.MessageData = url;
                        _messageProvider.Notify(request);
                        return;
                    }
                case QBO_Mac_Route:
                    {
                        // Forwards properties.appWindow as the route data.
                        var appWindow = ParseJson(json, _properties, "appWindow");

                        var request = new BrowserProcessMessage(_core);
                        request.MessageName = messageValue;
                        request.MessageData = appWindow;
                        _messageProvider.Notify(request);
                        return;
                    }
            }
        }

        /// <summary>
        /// Forwards only the message name; it is called after the company and user update.
        /// </summary>
        private void SendBrowserProcessMeesageNotification(CefProcessMessage response)
        {
            var request = new BrowserProcessMessage(_core);
            request.MessageName = response.Name;
            _messageProvider.Notify(request);
        }

        /// <summary>
        /// Copies SKU flags and names into the static CurrentCompanyInfo. The first eight reads sit
        /// outside any try, so a failure there reaches the caller. The later four are wrapped: one
        /// failing skips those after it in that block, and the error goes to the shared handler.
        /// </summary>
        static void UpdateCurrentCompanyInfo(CefDictionaryValue companyInfo, CefBrowser browser)
        {
            CurrentCompanyInfo.IsSimpleStartSku = companyInfo.GetBool("isSimpleStartSku");
            CurrentCompanyInfo.IsPlusSku = companyInfo.GetBool("isPlusSku");
            CurrentCompanyInfo.IsPayrollSku = companyInfo.GetBool("isPayrollSku");
            CurrentCompanyInfo.IsGlobalCompany = companyInfo.GetBool("isGlobalCompany");
            CurrentCompanyInfo.IsAccountantSku = companyInfo.GetBool("isAccountantSku");
            CurrentCompanyInfo.IsBasicSku = companyInfo.GetBool("isBasicSku");
            CurrentCompanyInfo.SkuName = companyInfo.GetString("name");
            CurrentCompanyInfo.SkuMnemonic = companyInfo.GetString("mnemonic");
            try
            {
                CurrentCompanyInfo.IsEligibleForDesktopImport = companyInfo.GetBool("isEligibleForDesktopImport");
                CurrentCompanyInfo.IsClassicMigrator = companyInfo.GetBool("isClassicMigrator");
                CurrentCompanyInfo.IsQBOLiteSku = companyInfo.GetBool("isQBOLiteSku");
                CurrentCompanyInfo.SkuId = companyInfo.GetInt("id");
            }
            catch (Exception ex)
            {
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebClient");
            }

            // The realm is marked as accountant at most once. When the page reports IsAccountant
            // and the stored flag is still false, the flag is set and the renderer is told to
            // route to /app/clients. A later update for the same realm finds the flag set and
            // sends nothing.
            bool isAccountant = companyInfo.GetBool("IsAccountant");
            if (isAccountant && !UserInfo.IsAccountant(UserInfo.GetRealmId()))
            {
                UserInfo.SetIsAccountant(UserInfo.GetRealmId(), isAccountant);
                CefProcessMessage message = CefProcessMessage.Create("route");
                message.Arguments.SetString(0, "/app/clients");
                browser.SendProcessMessage(CefProcessId.Renderer, message);
            }
        }

        /// <summary>
        /// Stores identity fields and five named permissions. A failure anywhere stops the
        /// remaining assignments, leaves the earlier ones in place, and goes to the shared handler.
        /// </summary>
        static void UpdateCurrentUserInfo(CefDictionaryValue userInfo, CefBrowser browser)
        {
            try
            {
                CurrentUserInfo.AuthId = userInfo.GetString("authId");
                CurrentUserInfo.IsAdmin = userInfo.GetBool("isAdmin");
                CurrentUserInfo.IsMasterAdmin = userInfo.GetBool("isMasterAdmin");
                CurrentUserInfo.Id = userInfo.GetString("id");
                CurrentUserInfo.AgentId = userInfo.GetString("agentId");
                CurrentUserInfo.RoleType = userInfo.GetString("roleType");

                CurrentUserInfo.AddPermission("accountingPermission", userInfo.GetString("accountingPermission"));
                CurrentUserInfo.AddPermission("companyInformationPermission", userInfo.GetString("companyInformationPermission"));
                CurrentUserInfo.AddPermission("manageClientsPermission", userInfo.GetString("manageClientsPermission"));
                CurrentUserInfo.AddPermission("subscriptionAndBillingPermission", userInfo.GetString("subscriptionAndBillingPermission"));
                CurrentUserInfo.AddPermission("userManagementPermission", userInfo.GetString("userManagementPermission"));
            }
            catch (Exception ex)
            {
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebClient");
            }
        }
    }
}

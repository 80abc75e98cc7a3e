namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Intuit.FenriVex.BizLogic.Authentication;
    using Intuit.FenriVex.QBOWinClient.Common.Messages;
    using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
    using System.Windows;
    using Xilium.CefGlue;

    /// <summary>
    /// QBCefLoadHandler helper class
    /// </summary>
    internal class QBCefLoadHandler : CefLoadHandler
    {
        #region Private member variables
        /// <summary>
        /// The browser container
        /// </summary>
        private QBCefBrowser _core = null;

        /// <summary>
        /// The message provider
        /// </summary>
        private IMessageProvider messageProvider;
        #endregion

        #region Intercept CEF event
        /// <summary>
        /// CefLoadHandler constructor
        /// </summary>
        /// <param name="msgProvider">Message provider</param>
        /// <param name="_core">QBBrowser (CEF Browser) container</param>
        public QBCefLoadHandler(IMessageProvider msgProvider, QBCefBrowser _core)
        {
            this._core = _core;
            this.messageProvider = msgProvider;
        }

        /// <summary>
        /// Called when a page is done loading.
        /// </summary>
        /// <param name="browser">Browser handling the request</param>
        /// <param name="frame">Frame</param>
        /// <param name="httpStatusCode">HTTP status code of the load</param>
        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            // Only the main frame's load end in the login browser sends these messages, once per
            // page.
            if (_core.isLoginBrowser && frame.IsMain)
            {
                BrowserProcessMessage msg = new BrowserProcessMessage();
                msg.MessageName = "ShowLoginPage";
                // Lets the view show the login page once loading has ended.
                messageProvider.Notify(msg);

                // Auto-populate Login form.
                CefProcessMessage message = CefProcessMessage.Create("inject_login");
                // The stored user name is sent as argument 0 for the renderer to fill into the
                // login form.
                message.Arguments.SetString(0, UserInfo.GetUserName());
                browser.SendProcessMessage(CefProcessId.Renderer, message);
            }
            base.OnLoadEnd(browser, frame, httpStatusCode);
        }

        /// <summary>
        /// Called when a navigation fails or is canceled.
        /// </summary>
        /// <param name="browser">Browser handling the request</param>
        /// <param name="frame">Frame</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorText">Error text</param>
        /// <param name="failedUrl">URL that failed to load</param>
        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            // Even on a failed load the login page is shown, so the view is not left waiting.
            if (_core.isLoginBrowser)
            {
                BrowserProcessMessage msg = new BrowserProcessMessage();
                msg.MessageName = "ShowLoginPage";
                messageProvider.Notify(msg);
            }
            base.OnLoadError(browser, frame, errorCode, errorText, failedUrl);
        }
        #endregion
    }
}

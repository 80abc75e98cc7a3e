namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using Xilium.CefGlue;
    using Intuit.FenriVex.BizLogic.Authentication;
    using Intuit.Spc.Authorization;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;

    internal class QBCefFocusHandler : CefFocusHandler
    {
        private QBCefBrowser _core = null;
        private AuthorizationClient _client;

        /// <summary>
        /// An authorization client is created per handler so the login state can be read at each
        /// focus request.
        /// </summary>
        public QBCefFocusHandler(QBCefBrowser _core)
        {
            this._core = _core;
            _client = AuthorizationClientFactory.CreateAuthorizationClient();
        }

        /// <summary>
        /// Called when the browser component is requesting focus. |source| indicates where the
        /// focus request is originating from. Return false to allow the focus to be set or true
        /// to cancel setting the focus.
        /// </summary>
        protected override bool OnSetFocus(CefBrowser browser, CefFocusSource source)
        {
            // While not authorized, focus requests to the login browser are cancelled; all other
            // cases use the default.
            if (_client.AuthorizationState == AuthorizationState.NotAuthorized && this._core.isLoginBrowser)
            {
                return true;
            }
            return base.OnSetFocus(browser, source);
        }
    }
}

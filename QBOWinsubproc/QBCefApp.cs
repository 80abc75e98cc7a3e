/*
 * Gives CEF the same QBCefRenderProcessHandler, created with the app, for every render-process
 * handler request.
 */
using Xilium.CefGlue;

namespace QBOWinsubproc
{
    class QBCefApp : CefApp
    {
        private CefRenderProcessHandler _renderProcessHandler = new QBCefRenderProcessHandler();

        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return _renderProcessHandler;
        }
    }
}

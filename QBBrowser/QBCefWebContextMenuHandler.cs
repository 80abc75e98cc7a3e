/*
 * Trims the browser's right-click menu, and routes command id 0 to the developer tools.
 */
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal class QBCefWebContextMenuHandler : CefContextMenuHandler
    {
        private readonly QBCefBrowser _core;

        public QBCefWebContextMenuHandler(QBCefBrowser core) : base()
        {
            _core = core;
        }

        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame,
                                                    CefContextMenuParams state, CefMenuModel model)
        {
            var type = state.ContextMenuType;

            // The flags are bit-tested. A click on neither an editable field nor selected text
            // clears the menu, so plain page areas show nothing, while fields and selections keep
            // the default items.
            if ((type & (CefContextMenuTypeFlags.Editable | CefContextMenuTypeFlags.Selection)) == CefContextMenuTypeFlags.None)
            {
                model.Clear();
            }
            base.OnBeforeContextMenu(browser, frame, state, model);
        }

        protected override bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            // Command id 0 opens the developer tools through the owning QBCefBrowser; every
            // command still goes on to the base handler.
            if (commandId == 0)
            {
                _core.OpenDevTools(browser);
            }
            return base.OnContextMenuCommand(browser, frame, state, commandId, eventFlags);
        }
    }
}

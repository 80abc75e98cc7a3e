using System.Windows;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal class QBCefWebJSDialogHandler: CefJSDialogHandler 
    {
        private readonly QBCefBrowser _core;

        public QBCefWebJSDialogHandler(QBCefBrowser core) : base()
        {
            _core = core;
        }
        /// <summary>
        /// The before-unload prompt is handled without showing anything: the page is left at once.
        /// </summary>
        protected override bool OnBeforeUnloadDialog(CefBrowser browser, string messageText, bool isReload, CefJSDialogCallback callback)
        {
            callback.Continue(true, string.Empty);
            return true;
        }

        protected override void OnDialogClosed(CefBrowser browser)
        {
        }

        protected override bool OnJSDialog(CefBrowser browser, string originUrl, string acceptLang, CefJSDialogType dialogType,
                                           string message_text, string default_prompt_text,
                                           CefJSDialogCallback callback, out bool suppress_message)
        {
            // Only Confirm can return false, and only when Cancel is chosen. Prompts show a plain
            // message and answer with the page's default text, not with user input.
            var msg = true;
            suppress_message = false;
            switch (dialogType)
            {
                case CefJSDialogType.Confirm:
                    var result = MessageBox.Show(message_text,
                             "FenriVex", MessageBoxButton.OKCancel, MessageBoxImage.Information);

                    if(result == MessageBoxResult.Cancel)
                    {
                        msg = false;
                    }
                    break;

                case CefJSDialogType.Alert:
                case CefJSDialogType.Prompt:
                default :
                     MessageBox.Show(message_text,
                     "FenriVex", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
            callback.Continue(msg, default_prompt_text);
            return true;
        }

        protected override void OnResetDialogState(CefBrowser browser)
        {
            
        }
    }
}

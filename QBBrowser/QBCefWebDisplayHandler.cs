/*
 * Keeps the native title bar of popup browser windows in step with the page title.
 */
using System;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal class QBCefWebDisplayHandler : CefDisplayHandler
    {
        private readonly QBCefBrowser _core;

        public QBCefWebDisplayHandler(QBCefBrowser core) : base()
        {
            _core = core;
        }

        protected override void OnTitleChange(CefBrowser browser, string title)
        {
            // Only popups are retitled. An empty or null title falls back to the fixed product
            // name, and the base handler runs in every case.
            if (browser.IsPopup)
            {
                IntPtr hWnd = browser.GetHost().GetWindowHandle();
                if (string.IsNullOrEmpty(title))
                {
                    NativeMethods.SetWindowText(hWnd, "FenriVex");
                    
                }
                else
                {
                    NativeMethods.SetWindowText(hWnd, title);
                }
            }

            base.OnTitleChange(browser, title);
        }
    }
}

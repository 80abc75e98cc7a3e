/*
 * Lets every download go ahead under CEF's suggested file name, with the save dialog shown so the
 * user picks where it goes.
 */
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal sealed class QBCefWebClientDownloadHandler : CefDownloadHandler
    {
        protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
        {
            callback.Continue(suggestedName, showDialog: true);

            base.OnBeforeDownload(browser, downloadItem, suggestedName, callback);
        }
    }
}

/*
 * Collects the body of a CEF URL request made for a QBCefWebResourceHandler, whose resHandler
 * field must be set before any callback runs. OnDownloadData appends each chunk to an in-memory
 * stream. OnRequestComplete records the response, removes any earlier cache files for the same
 * key, and posts the buffered data as a QBWebCacheRequestMessage. It then calls the handler's
 * ResponseHeadersReadyCallBack.Continue so CEF can read headers. A bad status or exception goes
 * through HandleRequestClientError, which sets the core's CefDownloadFailure flag on the first
 * failure.
 */
using Xilium.CefGlue;
using System;
using System.IO;
using System.Net;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using Intuit.FenriVex.QBOWinClient.Features.Analytics;
using Intuit.FenriVex.QBOWinClient.Model;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    sealed class QBCefWebRequestClient : CefUrlRequestClient
    {
        internal QBCefWebResourceHandler resHandler;
        internal CefResponse response;
        /// <summary>
        /// Stays -1 until OnRequestComplete sets it from the buffered length for a 2xx response
        /// other than 204.
        /// </summary>
        internal long dataLength = -1;
        internal MemoryStream dataStream;
        private ILogService logService = new FileLogService(typeof(QBCefWebRequestClient));
        private IMessageProvider messageProvider;

        /// <summary>
        /// With this constructor messageProvider stays null, so OnRequestComplete never posts a
        /// cache message.
        /// </summary>
        private QBCefWebRequestClient()
        {
            this.dataStream = new MemoryStream();
        }

        internal QBCefWebRequestClient(IMessageProvider msgProvider)
        {
            messageProvider = msgProvider;
            this.dataStream = new MemoryStream();
        }

        /// <summary>
        /// CEF can call this several times for one request; each chunk is appended to dataStream in
        /// order.
        /// </summary>
        protected override void OnDownloadData(CefUrlRequest request, Stream dataIn)
        {
            if (request == null || dataIn == null)
            {
                logService.Debug("QBCefWebRequestClient::OnDownloadData(), received null input");
                return;
            }

            using (var resp = request.GetResponse())
            {
                // Any status of 300 or more, redirects included, counts as a failed download.
                if (resp == null || resp.Status >= 300)
                {
                    logService.Error("QBCefWebRequestClient::OnDownloadData(), received bad response for url:" + resHandler.url);
                    HandleRequestClientError();
                    return;
                }
            }

            // On a copy failure the buffer is closed and the error path runs.
            try
            {
                dataIn.CopyTo(dataStream);
            }
            catch (Exception ex)
            {
                logService.Info("QBCefWebRequestClient::OnDownloadData()  Exception for url:" + resHandler.url);
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebRequestClient");
                dataStream.Close();
                HandleRequestClientError();
            }
            dataIn.Flush();
        }

        /// <summary>
        /// Only the first failure after the core flag is cleared sets CefDownloadFailure and
        /// considers a reload; later failures are only logged.
        /// </summary>
        private void HandleRequestClientError()
        {
            if (!resHandler.ClientHandler._core.CefDownloadFailure)
            {
                resHandler.ClientHandler._core.CefDownloadFailure = true;
                // A reload needs both the recover rule and a core that is not ignoring the current
                // cache.
                if (ReloadAsPerRecoverRules() && !resHandler.ClientHandler._core.IgnoreCurrentCache)
                {
                    resHandler.ReloadPageWithoutCaching(false);
                }
            }
            else
            {
                logService.Error("QBCefWebRequestClient::OnDownloadData(), Unable to download response for " + resHandler.url);
            }
        }

        /// <summary>
        /// Returns false, so HandleRequestClientError sets the failure flag without reloading.
        /// </summary>
        private bool ReloadAsPerRecoverRules()
        {
            return false;
        }

        protected override void OnDownloadProgress(CefUrlRequest request, long current, long total)
        {

        }

        /// <summary>
        /// A non-success request status is only logged; the response checks below still decide
        /// whether anything is cached.
        /// </summary>
        protected override void OnRequestComplete(CefUrlRequest request)
        {
            try
            {
                if (request == null)
                {
                    return;
                }

                response = request.GetResponse();
                if (request.RequestStatus != CefUrlRequestStatus.Success)
                {
                    logService.Info("QBCefWebRequestClient::OnRequestComplete(), Download Completed with error -Request status" + request.RequestStatus + ",Request Error:" + request.RequestError +
                         ",Response status:" + response?.Status + ",Response status text:" + response?.StatusText);
                }

                // Caching needs a 2xx status other than 204. A 206, for example, passes this test,
                // clears the current realm's data cache below, and is still cached.
                if (response != null && response.Status < 300
                       && response.Status != (int)HttpStatusCode.NoContent)
                {
                    if (response.Status != (int)HttpStatusCode.OK)
                    {
                        logService.Error("QBCefWebRequestClient::OnRequestComplete(), response.Status != 200, status code :" + response.Status);
                        QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.CURRENTREALMDATACACHEONLY);
                    }

                    var keyUrl = resHandler.url;
                    var headers = response.GetHeaderMap();

                    // Appending the range value makes each requested range of the same URL map to
                    // its own cache file.
                    if (resHandler != null && !string.IsNullOrEmpty(resHandler.xRange))
                    {
                        keyUrl += resHandler.xRange;
                    }
                    // The cache file name is the manager's name for the key plus a fixed suffix. A
                    // second name with "1" appended is also removed below.
                    var cached = QBWebCacheManager.GetCachedFileFullName(keyUrl) + "N06MA1";
                    try
                    {
                        // Old files for this key are deleted before new data is handed off. A
                        // deletion error is logged and ignored.
                        if (File.Exists(cached))
                            File.Delete(cached);
                        if (File.Exists(cached + "1"))
                            File.Delete(cached + "1");
                    }
                    catch (Exception ex)
                    {
                        logService.Info("QBCefWebRequestClient::OnRequestComplete(), Suppressing Exception: Reason: Encrypted file deletion failure. Invalid encrypted file may remain, but will not used, Exception:" + ex.Message);
                    }

                    dataLength = dataStream.Length;

                    try
                    {
                        // Empty bodies are not cached, and no message is sent without a provider.
                        if (messageProvider != null && dataLength != 0)
                        {
                            QBWebCacheRequestMessage wcReqMsg = new QBWebCacheRequestMessage();
                            wcReqMsg.CacheFileName = cached;
                            wcReqMsg.CacheFileData = dataStream;
                            messageProvider.Notify(wcReqMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.Info("QBCefWebRequestClient::OnRequestComplete(), Suppressing Exception: Reason: Cache File creation failure should not result in any bad user experience, Exception:" + ex.Message);
                    }
                }

                // CEF waits on this callback before asking the resource handler for headers, so
                // the normal path must reach it too.
                resHandler.ResponseHeadersReadyCallBack.Continue();
            }
            catch (Exception ex)
            {
                logService.Info("QBCefWebRequestClient::OnRequestComplete(), Exception for url:" + resHandler.url);
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebRequestClient");
                dataStream.Close();
                HandleRequestClientError();
                // CEF still waits for the headers; reading them finds the failure.
                resHandler.ResponseHeadersReadyCallBack.Continue();
            }
        }

        protected override void OnUploadProgress(CefUrlRequest request, long current, long total)
        {

        }
    }
}

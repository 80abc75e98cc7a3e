/*
 * Serves resource requests for an embedded CEF browser, either from an encrypted on-disk cache or
 * by forwarding them to the network. ProcessRequest picks the source: on a cache hit it copies the
 * encrypted body into a per-handler folder named by resHandlerId and continues at once; otherwise
 * it starts a CefUrlRequest whose client holds the server response and body. GetResponseHeaders
 * then fills the response from the decrypted copy plus cached headers, or from the server
 * response, saving those headers encrypted to disk. ReadResponse hands the chosen in-memory buffer
 * to CEF in chunks until it is used up. Failures fall back to reloading the main frame with
 * caching switched off.
 */
using Intuit.FenriVex.BizLogic.Security;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.Features;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    /// <summary>
    /// State set in ProcessRequest is read by GetResponseHeaders and then by ReadResponse, so for
    /// one request these calls must come in that order.
    /// </summary>
    internal sealed class QBCefWebResourceHandler : CefResourceHandler
    {
        /// <summary>
        /// Set once the whole buffer has been handed to CEF; the next ReadResponse call then
        /// returns false to end the response.
        /// </summary>
        private bool completed = false;
        /// <summary>
        /// Stored only on the network path; this class itself never invokes it.
        /// </summary>
        internal CefCallback ResponseHeadersReadyCallBack = null;
        internal QBCefWebRequestClient CefUrlRequestClient = null;
        internal QBCefWebRequestHandler ClientHandler { get; set; }
        internal string url = null;
        /// <summary>
        /// Names the per-handler cache folder and suffixes decrypted temp files, which keeps the
        /// files of handlers with different ids apart.
        /// </summary>
        internal ulong resHandlerId { get; set; }

        private string cachedFileFullName = string.Empty;
        /// <summary>
        /// Offset of the next byte to send from the active memory stream; reset to 0 once the
        /// stream is used up.
        /// </summary>
        private int bytesDone = 0;

        /// <summary>
        /// Value of the request's X-Range header, appended to the URL to form the cache key so each
        /// range is cached separately.
        /// </summary>
        internal string xRange = string.Empty;

        private ILogService logService = new FileLogService(typeof(QBCefWebResourceHandler));

        /// <summary>
        /// Per-instance map from URL to headers, so a lookup only hits headers stored by this same
        /// instance; other instances read the encrypted header file instead.
        /// </summary>
        private Dictionary<string, NameValueCollection> responseHeaderDictionary = new Dictionary<string, NameValueCollection>();
        private bool useCachedData = false;
        /// <summary>
        /// Decrypted cached body, loaded in GetResponseHeaders and read out by ReadResponse; the
        /// network path reads the request client's stream instead.
        /// </summary>
        private MemoryStream dataStream = null;
        private string decryptedFileFullName = string.Empty;
        private string CacheFileLocalPath = string.Empty;
        private IMessageProvider messageProvider;

        private QBCefWebResourceHandler()
        {

        }
        internal QBCefWebResourceHandler(IMessageProvider msgProvider)
        {
            this.messageProvider = msgProvider;
        }

        /// <summary>
        /// Every cookie may be sent and stored for requests this handler serves.
        /// </summary>
        protected override bool CanGetCookie(CefCookie cookie)
        {
            return true;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            return true;
        }

        protected override void Cancel()
        {
        }

        /// <summary>
        /// Returns true in every case except null input, even when the network request could not be
        /// created or an exception was caught, so CEF treats the request as handled.
        /// </summary>
        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            try
            {
                if (request == null || callback == null)
                {
                    this.logService.Error("QBCefWebResourceHandler::ProcessRequest(), null input");
                    return false;
                }

                this.url = request.Url;
                string keyUrl = this.url;

                NameValueCollection nVC = request.GetHeaderMap();

                // A range request gets its own cache key: for example, header value "0-99" makes
                // the key url + "0-99".
                if (nVC != null && nVC.AllKeys.Contains("X-Range"))
                {
                    this.xRange = nVC["X-Range"];
                    keyUrl += this.xRange;
                }

                bool isCached;

                // The cache is skipped once the core's IgnoreCurrentCache flag is set, which
                // ReloadPageWithoutCaching does after a failure.
                if (QBWebCacheManager.ShouldUseCachedResponse(keyUrl) && !this.ClientHandler._core.IgnoreCurrentCache)
                {
                    isCached = true;

                    // Cache the file in local disk
                    this.CacheFileLocalPath = Path.Combine(QBWebCacheManager.GetCacheFilePath(), resHandlerId.ToString());
                    try
                    {
                        if (!Directory.Exists(this.CacheFileLocalPath))
                        {
                            Directory.CreateDirectory(this.CacheFileLocalPath);
                        }

                        // The encrypted body sits in the shared cache under this name plus "1";
                        // copying it into the per-handler folder means DeleteLocalCache later
                        // removes the copy rather than the shared file.
                        this.cachedFileFullName = QBWebCacheManager.GetCachedFileFullName(keyUrl) + "N06MA1";
                        if (File.Exists((this.cachedFileFullName + 1)) && Directory.Exists(this.CacheFileLocalPath))
                        {
                            // The local copy is named from the hash of the plain url, without the
                            // X-Range value.
                            string localCacheFile = Path.Combine(this.CacheFileLocalPath, HashGenerator.GenerateKey(url) + "N06MA1" + 1);
                            if (!File.Exists(localCacheFile))
                            {
                                File.Copy(this.cachedFileFullName + 1, localCacheFile);
                            }

                            this.cachedFileFullName = localCacheFile;
                        }
                    }
                    catch (Exception)
                    {
                        this.logService.Info("QBCefWebResourceHandler::ProcessRequest(), Local Cache file Copy failure, Making server call");
                        isCached = false;
                        DeleteLocalCache();
                    }

                    if (isCached)
                    {
                        this.useCachedData = true;
                        // The body is already on disk, so CEF may ask for headers at once.
                        callback.Continue();
                        return true;
                    }
                }

                this.logService.Debug("QBCefWebResourceHandler::ProcessRequest(), Server call url: " + this.url);
                this.ResponseHeadersReadyCallBack = callback;

                this.CefUrlRequestClient = new QBCefWebRequestClient(this.messageProvider);
                this.CefUrlRequestClient.resHandler = this;

                // SkipCache bypasses CEF's own cache so the body comes from the network, while
                // AllowCachedCredentials still lets stored credentials be sent.
                request.Options = CefUrlRequestOptions.SkipCache | CefUrlRequestOptions.AllowCachedCredentials;

                CefUrlRequest urlRequest = CefUrlRequest.Create(request, this.CefUrlRequestClient);

                // A null result is only logged; the method still returns true.
                if (urlRequest == null)
                {
                    this.logService.Error("QBCefWebResourceHandler::ProcessRequest(), CefUrlRequest.Create() returned null" + this.url);
                }
            }
            catch (Exception ex)
            {
                this.logService.Info("QBCefWebResourceHandler::ProcessRequest(), Exception for url:" + url);
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebResourceHandler");
                ReloadPageWithoutCaching(true);
            }
            return true;
        }

        /// <summary>
        /// responseLength stays -1, which CEF reads as an unknown length, if every attempt fails;
        /// redirectUrl is always null.
        /// </summary>
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            redirectUrl = null;
            responseLength = -1;

            if (response != null)
            {
                short retryCount = 0;
                bool success = false;

                string keyUrl = this.url;
                if (!String.IsNullOrEmpty(this.xRange))
                {
                    keyUrl += this.xRange;
                }

                // Per-handler decrypted file name: the copy's name plus "_42" when resHandlerId is
                // 42.
                this.decryptedFileFullName = string.Format("{0}_{1}", this.cachedFileFullName, resHandlerId);

                // Up to four attempts: failures 1 to 3 sleep 100, 200 and 300 ms, and the fourth
                // reports the error and reloads without cache, with retryCount 4 ending the loop.
                // A URL containing blank.gif is tried four times without sleeping and never
                // triggers the reload.
                do
                {
                    try
                    {
                        retryCount++;
                        success = true;
                        if (this.useCachedData)
                        {
                            // Decrypting is skipped when a decrypted file from an earlier attempt
                            // is still there.
                            if (File.Exists(this.cachedFileFullName) && !File.Exists(this.decryptedFileFullName))
                            {
                                EncryptionHelpers.DecryptUsingRfc2898DeriveBytes(this.cachedFileFullName, this.decryptedFileFullName);
                            }

                            response.Status = 200;
                            response.StatusText = "OK";

                            // Headers are looked up by the plain url, and an empty
                            // case-insensitive collection is used when none were saved.
                            NameValueCollection headerData = this.GetResponseHeader(url);
                            if (headerData == null)
                                headerData = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
                            response.SetHeaderMap(headerData);
                            if (responseLength < 0)
                            {
                                using (FileStream fileStream = new FileStream(this.decryptedFileFullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    this.dataStream = new MemoryStream((int)fileStream.Length);
                                    fileStream.CopyTo(this.dataStream);
                                    responseLength = fileStream.Length;
                                }
                            }
                            // As we already consumed the encrypted data, delete the file now
                            DeleteLocalCache();
                            // continue jumps to the loop test; success is true there, so the loop
                            // ends.
                            continue;
                        }
                        else
                        {
                            // The using disposes the client's response after its status, MIME type
                            // and headers are copied.
                            using (CefResponse serverResponse = this.CefUrlRequestClient.response)
                            {
                                response.Status = serverResponse.Status;
                                response.StatusText = serverResponse.StatusText;
                                response.MimeType = serverResponse.MimeType;

                                NameValueCollection headerData = serverResponse.GetHeaderMap();
                                // The length comes from the request client, not from a header.
                                responseLength = this.CefUrlRequestClient.dataLength;
                                if (headerData != null)
                                {
                                    response.SetHeaderMap(headerData);
                                    // Headers are also persisted so a later cached serve of this
                                    // url can replay them.
                                    SetResponseHeader(url, headerData);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        this.logService.Info("QBCefWebResourceHandler::GetResponseHeaders(), Exception for url:" + url + ", Retry Count: " + retryCount);
                        DeleteLocalCache();

                        if (url.ToLower().Contains("blank.gif"))
                        {
                            this.logService.Error("QBCefWebResourceHandler::GetResponseHeaders(), Suppressing Exception for url:" + url + ", Exception:" + ex.Message + ", Retry Count: " + retryCount);
                        }
                        else if (retryCount > 3)
                        {
                            ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebResourceHandler");
                            ReloadPageWithoutCaching(true);
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(retryCount * 100);
                        }
                    }
                } while (!success && retryCount < 4);
            }
        }

        /// <summary>
        /// Removes the decrypted temp file, the file cachedFileFullName names, and the per-handler
        /// folder with everything in it. Runs after a cached body has been loaded into memory and
        /// after failures, so this handler's copies do not stay on disk.
        /// </summary>
        private void DeleteLocalCache()
        {
            try
            {
                // Delete the file copied locally
                if (File.Exists(this.decryptedFileFullName))
                {
                    File.Delete(this.decryptedFileFullName);
                }

                if (File.Exists(this.cachedFileFullName))
                {
                    File.Delete(this.cachedFileFullName);
                }

                if (Directory.Exists(this.CacheFileLocalPath))
                {
                    Directory.Delete(this.CacheFileLocalPath, true);
                }

            }
            catch (Exception)
            {
                // Suppress the exception, as its not fatal for the application.
            }
        }

        /// <summary>
        /// Acts only while IgnoreCurrentCache is false: with ignoreCache true, the first failure
        /// sets the flag and reloads once, and later failures on the same core do nothing. With
        /// ignoreCache false it reloads without setting the flag, so it can reload again.
        /// </summary>
        internal void ReloadPageWithoutCaching(bool ignoreCache = true)
        {
            if (!this.ClientHandler._core.IgnoreCurrentCache)
            {
                if (ignoreCache)
                {
                    this.ClientHandler._core.IgnoreCurrentCache = true;
                }

                string currentUrl = ClientHandler._core.CefBrowser.GetMainFrame().Url;
                ClientHandler._core.CefBrowser.GetMainFrame().LoadUrl(currentUrl);
            }
        }

        /// <summary>
        /// Returns true while bytes are written and false once completed, which ends the response
        /// for CEF; after an exception it also returns false, having triggered the reload. Example:
        /// a 10000-byte body with bytesToRead 4096 gives calls writing 4096, 4096 and 1808 bytes,
        /// the third setting completed, and a fourth call returning false.
        /// </summary>
        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            bytesRead = 0;
            bool retVal = false;
            if (response != null)
            {
                try
                {
                    if (this.completed)
                    {
                        this.bytesDone = 0;
                        ClientHandler.ReleaseStrongReference(this);
                    }
                    else if (!useCachedData)
                    {
                        // The network body is read from the request client's stream.
                        this.ReadMemoryStream(response, bytesToRead, CefUrlRequestClient.dataStream, ref bytesRead, ref retVal);
                    }
                    else
                    {
                        // Read from the cached data stream.
                        this.ReadMemoryStream(response, bytesToRead, this.dataStream, ref bytesRead, ref retVal);

                        // If its completed, close the stream
                        if (this.completed)
                        {
                            this.dataStream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logService.Info("QBCefWebResourceHandler::ReadResponse(), Exception for url:" + this.url);
                    ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebResourceHandler");
                    ReloadPageWithoutCaching(true);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Seeks to bytesDone before each read, so the stream's current position does not matter.
        /// An empty stream completes on the first call with 0 bytes written and retVal still true;
        /// the next call then ends the response.
        /// </summary>
        private void ReadMemoryStream(Stream response, int bytesToRead, MemoryStream stream, ref int bytesRead, ref bool retVal)
        {
            byte[] buffer = new byte[bytesToRead];
            stream.Seek(this.bytesDone, SeekOrigin.Begin);
            int bytesReadNow = stream.Read(buffer, 0, bytesToRead);
            response.Write(buffer, 0, bytesReadNow);
            bytesRead = bytesReadNow;
            bytesDone += bytesReadNow;
            if (bytesDone >= stream.Length)
            {
                completed = true;
                this.bytesDone = 0;
                ClientHandler.ReleaseStrongReference(this);
            }

            retVal = true;
        }
        /// <summary>
        /// Writes nothing when a plain header file already exists under the cached name plus the
        /// header suffix. A url this instance has seen before just gets its in-memory entry
        /// replaced; a new url is kept in memory, written as JSON, then encrypted to the same name
        /// plus "1", and the plain file is deleted. Multi-valued headers are saved as one
        /// comma-joined string because NvcToDictionary is called with false.
        /// </summary>
        private void SetResponseHeader(string inputUrl, NameValueCollection header)
        {
            StringLock stringLock = new StringLock();
            string cachedFileFullName = QBWebCacheManager.GetCachedFileFullName(inputUrl) + "H$A0$R";

            if (!File.Exists(cachedFileFullName))
            {
                string headerCacheKey = cachedFileFullName;
                // The lock key is the bare file name after the last backslash: a path ending in
                // \abc gives key abc.
                if (headerCacheKey.Contains(@"\"))
                {
                    headerCacheKey = headerCacheKey.Substring(headerCacheKey.LastIndexOf(@"\") + 1);
                }

                using (stringLock.AcquireLock(headerCacheKey))
                {
                    if (this.responseHeaderDictionary.ContainsKey(inputUrl))
                    {
                        this.responseHeaderDictionary[inputUrl] = header;
                    }
                    else
                    {
                        this.responseHeaderDictionary.Add(inputUrl, header);

                        Dictionary<string, object> dictionary = NvcToDictionary(header, false);
                        string jsonText = (new JavaScriptSerializer()).Serialize(dictionary);
                        File.WriteAllText(cachedFileFullName, jsonText);
                        EncodeHeaderFile(cachedFileFullName);
                    }
                }
            }
        }

        /// <summary>
        /// Looks in this instance's map first, then in the encrypted header file; returns null when
        /// neither holds headers or the JSON parses to null.
        /// </summary>
        private NameValueCollection GetResponseHeader(string inputUrl)
        {
            StringLock stringLock = new StringLock();
            string cachedFileFullName = QBWebCacheManager.GetCachedFileFullName(inputUrl) + "H$A0$R";
            string headerCacheKey = cachedFileFullName;

            if (headerCacheKey.Contains(@"\"))
            {
                headerCacheKey = headerCacheKey.Substring(headerCacheKey.LastIndexOf(@"\") + 1);
            }

            using (stringLock.AcquireLock(headerCacheKey))
            {
                NameValueCollection nvc = null;
                if (this.responseHeaderDictionary.ContainsKey(inputUrl))
                {
                    nvc = this.responseHeaderDictionary[inputUrl];
                }
                else
                {
                    string jsonText = ReadJsonForUrl(inputUrl);
                    if (!string.IsNullOrEmpty(jsonText))
                    {
                        nvc = JsonToNvc(jsonText);
                    }
                }
                return nvc;
            }
        }

        /// <summary>
        /// An existing encrypted file is kept unchanged, so the first headers saved for a url are
        /// the ones replayed; the plain JSON file is removed either way.
        /// </summary>
        private static void EncodeHeaderFile(string headerCacheFile)
        {
            if (!File.Exists(headerCacheFile + "1"))
            {
                EncryptionHelpers.EncryptUsingRfc2898DeriveBytes(headerCacheFile, headerCacheFile + "1");
            }

            // Delete the old cache file, in case we already changed the file to encrypted (+1) file.
            if (File.Exists(headerCacheFile))
            {
                File.Delete(headerCacheFile);
            }
        }

        /// <summary>
        /// Decrypts to a temp file suffixed with _resHandlerId and returns its name. A decrypt
        /// error is logged and swallowed, so the name is returned even when no file was written,
        /// and the caller's read then throws.
        /// </summary>
        private string DecodeHeaderFile(string headerCacheFile)
        {
            string tempfile = string.Format("{0}_{1}", headerCacheFile, resHandlerId);

            try
            {
                if (!File.Exists(tempfile))
                {
                    EncryptionHelpers.DecryptUsingRfc2898DeriveBytes(headerCacheFile, tempfile);
                }
            }
            catch (Exception ex)
            {
                this.logService.Info("QBCefWebResourceHandler::DecodeHeaderFile(), Decrypt file, Suppressing Exception for url:" + url);
                ExceptionHandlerCEF.HandleCachingException(ex, "QBCefWebResourceHandler");

            }
            return tempfile;
        }

        /// <summary>
        /// Returns an empty string when no encrypted header file exists; otherwise it decrypts,
        /// reads the bytes, deletes the temp file and decodes the bytes as UTF-8.
        /// </summary>
        private string ReadJsonForUrl(string inputUrl)
        {
            string headerCacheFile = QBWebCacheManager.GetCachedFileFullName(inputUrl) + "H$A0$R" + "1";

            if (File.Exists(headerCacheFile))
            {
                string decodedFileName = DecodeHeaderFile(headerCacheFile);
                byte[] jsonTextBytes = File.ReadAllBytes(decodedFileName);

                if (!string.IsNullOrEmpty(decodedFileName) && File.Exists(decodedFileName))
                {
                    File.Delete(decodedFileName);
                }

                return System.Text.Encoding.UTF8.GetString(jsonTextBytes);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// With handleMultipleValuesPerKey true, a key with one value maps to a string and one with
        /// several maps to a string array; with false, the indexer gives all values joined by
        /// commas. The false form keeps every value a string, which matches the
        /// Dictionary&lt;string, string&gt; that JsonToNvc reads back.
        /// </summary>
        private static Dictionary<string, object> NvcToDictionary(NameValueCollection nvc, bool handleMultipleValuesPerKey)
        {
            var result = new Dictionary<string, object>();
            foreach (string key in nvc.Keys)
            {
                if (handleMultipleValuesPerKey)
                {
                    string[] values = nvc.GetValues(key);
                    if (values.Length == 1)
                    {
                        result.Add(key, values[0]);
                    }
                    else
                    {
                        result.Add(key, values);
                    }
                }
                else
                {
                    result.Add(key, nvc[key]);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the collection with one entry per key; a null deserialize result gives null,
        /// which GetResponseHeader passes on to its caller.
        /// </summary>
        private static NameValueCollection JsonToNvc(string jsonText)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var dict = serializer.Deserialize<Dictionary<string, string>>(jsonText);
            NameValueCollection coll = null;
            if (dict != null)
            {
                coll = new NameValueCollection(dict.Count);
                foreach (var item in dict)
                {
                    coll.Add(item.Key, item.Value);
                }
            }

            return coll;
        }
    }
}

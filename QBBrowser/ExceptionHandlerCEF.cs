namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using System;
    using Common.ExceptionHandler;
    using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
    using static global::Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler.ExceptionDataConstants;

    /// <summary>
    /// Wrapper class that provides methods to handle Exceptions thrown from BrowserWindow, QBMessageProvider or QBRequestProvider
    /// </summary>
    public sealed class ExceptionHandlerCEF : ExceptionHandlerBase
    {
        /// <summary>
        /// Handle Exceptions thrown from Caching
        /// </summary>
        public static void HandleCachingException(Exception ex, string className)
        {
            // HandleException reports the details through an out parameter, so a local is needed
            // even though this wrapper discards it.
            ExceptionDetails eDetails = default(ExceptionDetails);
            // Caching failures are always reported under the MSPA module, whatever class name is
            // passed.
            HandleException(ex, className, ExceptionReportingModule.MSPA, out eDetails);
        }
    }
}

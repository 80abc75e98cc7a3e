using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Intuit.FenriVex.QBOWinClient.Common.Logging;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using static Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler.ExceptionDataConstants;

namespace Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler
{
    /// <summary>
    /// Base of the per-module exception handlers.
    /// </summary>
    public class ExceptionHandlerBase
    {
        private static ILogService logService = new FileLogService(typeof(ExceptionHandlerBase));

        /// <summary>
        /// Logs the exception (with its inner exceptions and stack trace) under the module and
        /// class name, and tells the caller what it was: CONNECTIVITYISSUE when a network failure
        /// is in its chain or the machine has no network, UNKNOWNERROR otherwise.
        /// </summary>
        public static void HandleException(Exception ex, string className, ExceptionReportingModule module, out ExceptionDetails details)
        {
            details = new ExceptionDetails();
            details.action = IsConnectivityIssue(ex) ? ExceptionAction.CONNECTIVITYISSUE : ExceptionAction.UNKNOWNERROR;
            logService.Error(string.Format("{0}::{1}, {2}: {3}", module, className, details.action, ex));
        }

        private static bool IsConnectivityIssue(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is WebException || e is HttpRequestException || e is SocketException)
                {
                    return true;
                }
            }

            return ex != null && !UtilityMethods.IsNetworkConnected();
        }
    }
}

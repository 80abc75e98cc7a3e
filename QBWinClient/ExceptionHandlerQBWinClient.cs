/*
 * Passes any exception from the client's classes to the shared base handler, tagged with the
 * QB_WIN_CLIENT reporting module and the caller-supplied class name.
 */
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using System;

namespace Intuit.FenriVex.QBOWinClient.QBWinClient
{
    public class ExceptionHandlerQBWinClient : ExceptionHandlerBase
    {
        public static void HandleQBWinClientException(Exception ex, string className)
        {
            ExceptionDataConstants.ExceptionDetails exDetail;
            HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.QB_WIN_CLIENT, out exDetail);
        }
    }
}

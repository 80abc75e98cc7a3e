/*
 * Passes an exception from the view layer to the shared base handler, tagged with the QBView
 * reporting module and the caller's class name, and drops the returned details.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;

namespace Intuit.FenriVex.QBOWinClient.QBView
{
    public class ExceptionHandlerQBView : ExceptionHandlerBase
    {
        public static void HandleQBViewException(Exception ex, string className)
        {
            ExceptionDataConstants.ExceptionDetails _exceptionDetails;
            HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.QBView, out _exceptionDetails);
        }
    }
}

using System;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using static Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler.ExceptionDataConstants;

namespace QBOWinsubproc
{
    /// <summary>
    /// QBOWinSubProc assembly class which implements composite exception handling
    /// </summary>
    public class ExceptionHandlerQBOWinSubProc : ExceptionHandlerBase
    {
        /// <summary>QBOWinSubProc exception handler</summary>
        /// <param name="ex">exception object to be handled</param>
        /// <param name="className">contextual information</param>
        public static void HandleQBOWinSubProcException(Exception ex, string className)
        {
            // Filled in by the base handler but not used here; the call exists only for reporting.
            ExceptionDetails exceptionDetails;
            // Routes failures through the shared handler tagged with this assembly's module, so
            // reports can be told apart by process.
            HandleException(ex, className, ExceptionReportingModule.QBOWinsubproc, out exceptionDetails);
        }
    }
}

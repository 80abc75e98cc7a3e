using System;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;

namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{
    /// <summary>
    /// Class to handle exceptions explicitly for the Analytics module
    /// </summary>
    public class ExceptionHandlerAnalytics : ExceptionHandlerBase
    {
        /// <summary>
        /// Routes an analytics failure to the shared handler tagged with the analytics module. The
        /// details struct starts at its default value and is passed out for the handler to fill;
        /// callers then carry on without rethrowing.
        /// </summary>
        public static void HandleAnalyticsException(Exception ex, string className)
        {
            ExceptionDataConstants.ExceptionDetails exceptionDetails = default(ExceptionDataConstants.ExceptionDetails);
            ExceptionHandlerBase.HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.AnalyticsModule, out exceptionDetails);
        }
    }
}

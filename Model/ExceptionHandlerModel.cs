/*
 * Routes a model-layer exception to the shared base handler, tagged with the Model reporting
 * module.
 */
using System;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.BizLogic;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    using Common.ExceptionHandler;
    using Common.Utility;

    public class ExceptionHandlerModel : ExceptionHandlerBase
    {
        public static void HandleModelException(Exception ex, string className)
        {
            ExceptionDataConstants.ExceptionDetails exceptionDetails;
            // The details filled into the out parameter are not used here.
            HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.Model, out exceptionDetails);
        }
    }
}

using System;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;
using Intuit.FenriVex.QBOWinClient.Common.Logging;

namespace Intuit.FenriVex.QBOWinClient.ViewModel
{
    public class ExceptionHandlerViewModel : ExceptionHandlerBase
    {
        /// <summary>
        /// Method to handle View Model Exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="className"></param>
        public static void HandleViewModelException(Exception ex, string className)
        {
            // A fresh details object is passed out; the handler fills it in, and the result
            // is discarded here.
            ExceptionDataConstants.ExceptionDetails eDetails = new ExceptionDataConstants.ExceptionDetails();
            // Logs and reports the exception under the VIEWMODEL module, tagged with the caller's
            // class name.
            HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.VIEWMODEL, out eDetails);
        }
    }
}

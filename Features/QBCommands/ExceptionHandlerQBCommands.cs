/*
 * Routes command failures to the shared base exception handler under the QBCommands reporting
 * module; the handling status returned through the out parameter is discarded.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Common.ExceptionHandler;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class ExceptionHandlerQBCommands : ExceptionHandlerBase
    {
        public static void HandleQBCommandsException(Exception ex, string className)
        {
            ExceptionDataConstants.ExceptionDetails statusOfExceptionHanlding;
            HandleException(ex, className, ExceptionDataConstants.ExceptionReportingModule.QBCommands, out statusOfExceptionHanlding);
        }
    }


}

/*
 * Command "usingmultiplewindows" picks UsingMultipleWindows.pdf for the current company's locale
 * and opens it with its associated application, always reporting success.
 */
using System;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class UsingMultipleWindowsQBCommandHandler : AbstractQBCommandHandler
    {
        public UsingMultipleWindowsQBCommandHandler()
        {
            this.CommandId = "usingmultiplewindows";
        }

        public override bool Execute()
        {
            try
            {
                string locale = UserInfo.GetCurrentCompanyLocale();
                string fileName = UtilityMethods.GetLocalizedPdfFilePath("UsingMultipleWindows.pdf", locale);
                // A null or empty path opens nothing and raises no error.
                if (!string.IsNullOrEmpty(fileName))
                {
                    UtilityMethods.OpenFileWithAssociatedApplication(fileName);
                }
            }
            catch (System.Exception exception)
            {
                // Failures from the locale lookup, the path lookup or the launch are handed off
                // together with the command id, and Execute still returns true.
                ExceptionHandlerQBCommands.HandleQBCommandsException(exception, "Exception opening PDF with CommandId=" + this.CommandId);
            }

            return true;
        }
    }
}

/*
 * Opens the FAQ PDF localized to the current company's locale in whatever application the system
 * associates with the file; an empty path from the lookup skips opening.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.BizLogic.Authentication;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class AppFaqQBCommandHandler : AbstractQBCommandHandler
    {
        public AppFaqQBCommandHandler()
        {
            CommandId = "appfaq";
        }

        public override bool Execute()
        {
            try
            {
                string regionLocale = UserInfo.GetCurrentCompanyLocale();
                string pdfFile = UtilityMethods.GetLocalizedPdfFilePath("FenriVexWindowsFAQs.pdf", regionLocale);
                if (!string.IsNullOrEmpty(pdfFile))
                {
                    UtilityMethods.OpenFileWithAssociatedApplication(pdfFile);
                }
            }
            catch (Exception ex)
            {
                // Failures in the locale lookup or in opening are logged with the command id and
                // swallowed, so Execute returns true even when nothing opened.
                ExceptionHandlerQBCommands.HandleQBCommandsException(ex, "Exception opening PDF with CommandId=" + this.CommandId);
            }
            return true;
        }
    }


}

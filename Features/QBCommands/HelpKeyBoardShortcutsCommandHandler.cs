/*
 * Opens the keyboard-shortcuts PDF localized to the current company's locale, using the same
 * lookup-then-open steps as the FAQ command. An empty path from the lookup means no file is
 * opened.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.BizLogic.Authentication;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class HelpKeyBoardShortcutsCommandHandler : AbstractQBCommandHandler
    {
        public HelpKeyBoardShortcutsCommandHandler()
        {
            CommandId = "keyboardshortcuts";
        }
        public override bool Execute()
        {
            try
            {
                string regionLocale = UserInfo.GetCurrentCompanyLocale();
                string pdfFile = UtilityMethods.GetLocalizedPdfFilePath("FenriVexWindowsKeyboard.pdf", regionLocale);
                if (!string.IsNullOrEmpty(pdfFile))
                {
                    UtilityMethods.OpenFileWithAssociatedApplication(pdfFile);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the command id and not rethrown, so the command returns
                // true whether or not the file opened.
                ExceptionHandlerQBCommands.HandleQBCommandsException(ex, "Exception opening PDF with CommandId=" + CommandId);
            }
            return true;
        }
    }


}

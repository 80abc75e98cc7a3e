/*
 * Handles the about command: when a message provider has been set it broadcasts a
 * ShowAboutDialogMessage and returns true; without one it does nothing and returns false.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class AboutFenriVexQBCommandHandler : AbstractQBCommandHandler
    {

        public AboutFenriVexQBCommandHandler()
        {
            CommandId = "aboutfenriVex";
        }

        public override bool Execute()
        {
            if (MessageProvider == null)
                return false;
            MessageProvider.Notify<ShowAboutDialogMessage>(new ShowAboutDialogMessage());
            return true;
        }
    }
}

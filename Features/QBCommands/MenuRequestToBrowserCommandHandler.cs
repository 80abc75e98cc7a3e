/*
 * Fallback for command ids that have no native handler: QBCommandManager hands the raw id to
 * Execute(object), which forwards it to the browser process in a BrowserProcessMessage.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class MenuRequestToBrowserCommandHandler : AbstractQBCommandHandler
    {
        public MenuRequestToBrowserCommandHandler()
        {
            CommandId = "MenuRequestToBrowser";
        }

        public override bool Execute()
        {
            return true;
        }

        public override bool Execute(object obj)
        {
            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = "MenuRequestToBrowser";
            // obj must be a string or null; any other type makes this cast throw.
            processMessage.MessageData = (string)obj;
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            return true;
        }
    }


}

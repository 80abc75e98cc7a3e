/*
 * Sends a maximize BrowserProcessMessage through MessageProvider, which must have been assigned by
 * QBCommandFactory before execution; the message name literal mirrors the command id.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class MaximizeQBCommandHandler : AbstractQBCommandHandler
    {
        public MaximizeQBCommandHandler()
        {
            CommandId = "maximize";
        }

        public override bool Execute()
        {

            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = "maximize";
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            
            return true;
        }
    }


}

/*
 * Sends a snaptotheleft BrowserProcessMessage to the browser process through MessageProvider and
 * always returns true; the message name is a separate literal equal to the command id.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SnapToLeftQBCommandHandler : AbstractQBCommandHandler
    {
        public SnapToLeftQBCommandHandler()
        {
            CommandId = "snaptotheleft";
        }

        public override bool Execute()
        {

            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = "snaptotheleft";
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            return true;
        }
    }


}

/*
 * Sends an enterfullscreenmode BrowserProcessMessage to the browser process through
 * MessageProvider. The message name is a separate literal that matches the command id, so changing
 * one does not change the other.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class EnterFullScreenModeQBCommandHandler : AbstractQBCommandHandler
    {
        public EnterFullScreenModeQBCommandHandler()
        {
            CommandId = "enterfullscreenmode";
        }

        public override bool Execute()
        {

            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = "enterfullscreenmode";
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            return true;
        }
    }


}

/*
 * Sends a minimize BrowserProcessMessage to the browser process through MessageProvider; Execute
 * assumes the provider was set during factory registration and always returns true.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class MinimizeQBCommandHandler : AbstractQBCommandHandler
    {
        public MinimizeQBCommandHandler()
        {
            CommandId = "minimize";
        }

        public override bool Execute()
        {

            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = "minimize";
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            return true;
        }
    }
}

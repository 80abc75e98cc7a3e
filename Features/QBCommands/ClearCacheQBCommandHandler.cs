/*
 * Forwards the clear-cache command to the browser process as a BrowserProcessMessage named with
 * the command id, using the MessageProvider assigned at registration.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    class ClearCacheQBCommandHandler : AbstractQBCommandHandler
    {
        public ClearCacheQBCommandHandler()
        {
            CommandId = "clearcache";
        }

        public override bool Execute()
        {
            BrowserProcessMessage processMessage = new BrowserProcessMessage();
            processMessage.MessageName = CommandId;
            MessageProvider.Notify<BrowserProcessMessage>(processMessage);
            return true;
        }
    }
}

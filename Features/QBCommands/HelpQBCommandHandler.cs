/*
 * Broadcasts a GlobalActionMessage carrying the help action through the MessageProvider assigned
 * by the factory, and always reports success.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class HelpQBCommandHandler : AbstractQBCommandHandler
    {
        public HelpQBCommandHandler()
        {
            CommandId = "fenrivexhelp";
        }
        public override bool Execute()
        {
            GlobalActionMessage eventActionMessage = new GlobalActionMessage();
            eventActionMessage.Message = "help";
            MessageProvider.Notify<GlobalActionMessage>(eventActionMessage);
            return true;
        }
    }
}

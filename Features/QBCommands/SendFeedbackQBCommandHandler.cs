/*
 * Broadcasts a GlobalActionMessage carrying the feedback action, the same message type the help
 * command sends with a different action, through the factory-assigned MessageProvider.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SendFeedbackQBCommandHandler : AbstractQBCommandHandler
    {
        public SendFeedbackQBCommandHandler()
        {
            CommandId = "sendfeedback";
        }
        public override bool Execute()
        {
            GlobalActionMessage eventActionMessage = new GlobalActionMessage();
            eventActionMessage.Message = "feedback";
            MessageProvider.Notify<GlobalActionMessage>(eventActionMessage);
            return true;
        }
    }


}

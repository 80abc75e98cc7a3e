/*
 * Asks for printing by broadcasting a QBOTrowserActionMessage carrying the qbo_print action
 * through MessageProvider; success is reported without waiting for any result.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class PrintQBCommandHandler : AbstractQBCommandHandler
    {
        public PrintQBCommandHandler()
        {
            CommandId = "print";
        }
        public override bool Execute()
        {
            QBOTrowserActionMessage eventActionMessage = new QBOTrowserActionMessage();
            eventActionMessage.Message = "qbo_print";
            MessageProvider.Notify<QBOTrowserActionMessage>(eventActionMessage);
            return true;
        }
    }
}

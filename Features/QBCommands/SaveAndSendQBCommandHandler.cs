/*
 * Asks for save-and-send by broadcasting a QBOTrowserActionMessage with the qbo_save_send action
 * through MessageProvider; it reports success immediately, whether or not any listener acts.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SaveAndSendQBCommandHandler : AbstractQBCommandHandler
    {

        public SaveAndSendQBCommandHandler()
        {
            CommandId = "saveandsend";
        }

        public override bool Execute()
        {
            QBOTrowserActionMessage eventActionMessage = new QBOTrowserActionMessage();
            eventActionMessage.Message = "qbo_save_send";
            MessageProvider.Notify<QBOTrowserActionMessage>(eventActionMessage);
            return true;
        }
    }


}

/*
 * Asks for save-and-new by broadcasting a QBOTrowserActionMessage with the qbo_save_new action
 * through MessageProvider; it reports success immediately, whether or not any listener acts.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SaveAndNewQBCommandHandler : AbstractQBCommandHandler
    {
        public SaveAndNewQBCommandHandler()
        {
            CommandId = "saveandnew";
        }

        public override bool Execute()
        {
            QBOTrowserActionMessage eventActionMessage = new QBOTrowserActionMessage();
            eventActionMessage.Message = "qbo_save_new";
            MessageProvider.Notify<QBOTrowserActionMessage>(eventActionMessage);
            return true;
        }
    }


}

/*
 * Asks for save-and-close by broadcasting a QBOTrowserActionMessage with the qbo_save_close action
 * through MessageProvider; it reports success immediately, whether or not any listener acts.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SaveAndCloseQBCommandHandler : AbstractQBCommandHandler
    {
        public SaveAndCloseQBCommandHandler()
        {
            CommandId = "saveandclose";
        }

        public override bool Execute()
        {
            QBOTrowserActionMessage eventActionMessage = new QBOTrowserActionMessage();
            eventActionMessage.Message = "qbo_save_close";
            MessageProvider.Notify<QBOTrowserActionMessage>(eventActionMessage);
            return true;
        }
    }


}

/*
 * Asks listeners to show the create-customer lightbox by broadcasting a ShowLightBoxMessage
 * carrying its key; MessageProvider must already have been set by
 * QBCommandFactory.RegisterNativeQBCommands.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class CreateCustomerQBCommandHandler : AbstractQBCommandHandler
    {
        public CreateCustomerQBCommandHandler()
        {
            CommandId = "createcustomer";
        }
        public override bool Execute()
        {
            ShowLightBoxMessage eventActionMessage = new ShowLightBoxMessage();
            eventActionMessage.Message = "qbo_create_customer";
            MessageProvider.Notify<ShowLightBoxMessage>(eventActionMessage);
            return true;
        }
    }
}

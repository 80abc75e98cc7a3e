/*
 * Asks listeners to show the create-vendor lightbox by broadcasting a ShowLightBoxMessage carrying
 * its key; MessageProvider must already have been set by
 * QBCommandFactory.RegisterNativeQBCommands.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class CreateVendorQBCommandHandler : AbstractQBCommandHandler
    {
        public CreateVendorQBCommandHandler()
        {
            CommandId = "createvendor";
        }

        public override bool Execute()
        {
            ShowLightBoxMessage eventActionMessage = new ShowLightBoxMessage();
            eventActionMessage.Message = "qbo_create_vendor";
            MessageProvider.Notify<ShowLightBoxMessage>(eventActionMessage);
            return true;
        }
    }
}

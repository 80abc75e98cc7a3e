/*
 * Command "zoomout" publishes a BrowserProcessMessage named "zoomout" through MessageProvider and
 * returns true; without an access modifier the class is visible only inside its assembly.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    class ZoomOutQBCommandHandler : AbstractQBCommandHandler
    {

        public ZoomOutQBCommandHandler()
        {
            this.CommandId = "zoomout";
        }

        public override bool Execute()
        {
            BrowserProcessMessage message = new BrowserProcessMessage();
            message.MessageName = "zoomout";
            MessageProvider.Notify<BrowserProcessMessage>(message);
            return true;
        }
    }
}

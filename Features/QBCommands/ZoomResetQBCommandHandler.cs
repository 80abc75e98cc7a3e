/*
 * Command "zoomreset" publishes a BrowserProcessMessage whose name matches the command id through
 * MessageProvider and returns true whether or not anything receives it.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class ZoomResetQBCommandHandler : AbstractQBCommandHandler
    {
        public ZoomResetQBCommandHandler()
        {
            this.CommandId = "zoomreset";
        }

        public override bool Execute()
        {
            BrowserProcessMessage message = new BrowserProcessMessage();
            message.MessageName = "zoomreset";
            MessageProvider.Notify<BrowserProcessMessage>(message);
            return true;
        }
    }
}

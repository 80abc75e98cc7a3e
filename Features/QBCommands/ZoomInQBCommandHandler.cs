/*
 * Command "zoomin" publishes a BrowserProcessMessage whose name matches the command id through
 * MessageProvider and returns true without waiting for any receiver.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class ZoomInQBCommandHandler : AbstractQBCommandHandler
    {

        public ZoomInQBCommandHandler()
        {
            this.CommandId = "zoomin";
        }

        public override bool Execute()
        {
            BrowserProcessMessage message = new BrowserProcessMessage();
            message.MessageName = "zoomin";
            MessageProvider.Notify<BrowserProcessMessage>(message);
            return true;
        }
    }
}

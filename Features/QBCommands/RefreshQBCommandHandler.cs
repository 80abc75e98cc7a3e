/*
 * Answers the refresh command by broadcasting an empty RefreshButtonClickedMessage through the
 * factory-assigned MessageProvider and always returns true.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class RefreshQBCommandHandler : AbstractQBCommandHandler
    {
        public RefreshQBCommandHandler()
        {
            CommandId = "refresh";
        }
        public override bool Execute()
        {
            RefreshButtonClickedMessage refreshButtonMessage = new RefreshButtonClickedMessage();
            MessageProvider.Notify<RefreshButtonClickedMessage>(refreshButtonMessage);
            return true;
        }
    }
}

/*
 * Signs out by broadcasting a CloseMainWindowMessage whose reason is SignOut; the quit command
 * sends the same message type with CloseAppCompletely, so listeners tell the two apart by
 * MessageData.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SignOutQBCommandHandler : AbstractQBCommandHandler
    {
        public SignOutQBCommandHandler()
        {
            CommandId = "signout";
        }
        public override bool Execute()
        {
            CloseMainWindowMessage closeMainWindowMessage = new CloseMainWindowMessage();
            closeMainWindowMessage.MessageData = CloseMainWindowMessage.EventMessage.SignOut;
            MessageProvider.Notify<CloseMainWindowMessage>(closeMainWindowMessage);
            return true;
        }
    }


}

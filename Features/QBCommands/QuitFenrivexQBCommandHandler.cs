using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class QuitFenrivexQBCommandHandler : AbstractQBCommandHandler
    {
        public QuitFenrivexQBCommandHandler()
        {
            CommandId = "exitfenrivex";
        }
        /// <summary>
        /// Closes the main window with the CloseAppCompletely reason. Sign-out uses the same message with
        /// its own reason.
        /// </summary>
        public override bool Execute()
        {
            CloseMainWindowMessage closeMainWindowMessage = new CloseMainWindowMessage();
            closeMainWindowMessage.MessageData = CloseMainWindowMessage.EventMessage.CloseAppCompletely;
            MessageProvider.Notify<CloseMainWindowMessage>(closeMainWindowMessage);
            return true;
        }
    }
}

/*
 * Answers the managefavorites command by broadcasting an empty ShowToolTipFavoriteMessage through
 * MessageProvider; no favorites are read or changed here, and Execute always returns true.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class ManageFavoritesQBCommandHandler : AbstractQBCommandHandler
    {
        public ManageFavoritesQBCommandHandler()
        {
            CommandId = "managefavorites";
        }
        public override bool Execute()
        {
            ShowToolTipFavoriteMessage tooltipMessage = new ShowToolTipFavoriteMessage();
            MessageProvider.Notify<ShowToolTipFavoriteMessage>(tooltipMessage);
            return true;
        }
    }


}

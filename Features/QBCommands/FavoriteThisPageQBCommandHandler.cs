/*
 * Handles favoritethispage by broadcasting an empty SaveAsFavoriteMessage through the
 * MessageProvider set during factory registration; the command carries no page data and always
 * returns true.
 */
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class FavoriteThisPageQBCommandHandler : AbstractQBCommandHandler
    {

        public FavoriteThisPageQBCommandHandler()
        {
            CommandId = "favoritethispage";
        }

        public override bool Execute()
        {

            SaveAsFavoriteMessage saveAsFavoriteMessage = new SaveAsFavoriteMessage();
            MessageProvider.Notify<SaveAsFavoriteMessage>(saveAsFavoriteMessage);

            return true;
        }



    }
}

/*
 * Contract for a user's favorites in one realm: list them, and insert, update or delete one
 * favorite.
 */
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Services.Favorites
{
    public interface IFavoritesService
    {
        IList<FavoritesModel> GetFavorites(string userName, string realmId);

        void InsertFavorite(FavoritesModel favorite);

        void UpdateFavorite(FavoritesModel favorite);

        void DeleteFavorite(FavoritesModel favorite);
    }
}

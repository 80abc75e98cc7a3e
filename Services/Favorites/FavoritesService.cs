/*
 * Passes favorites between callers and the FavoritesModel repository, filtering reads by user and
 * realm together and forwarding inserts, updates and deletes unchanged.
 */
using Intuit.FenriVex.QBOWinClient.DAL.Repository;
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Services.Favorites
{
    /// <summary>
    /// Favorites of one user in one company (realm).
    /// </summary>
    public class FavoritesService : IFavoritesService
    {
        private readonly IRepository<FavoritesModel> repository;

        public FavoritesService(IRepository<FavoritesModel> repository)
        {
            this.repository = repository;
        }

        public IList<FavoritesModel> GetFavorites(string userName, string realmId)
        {
            // Find joins both filters with AND, so a favorite must match user and realm.
            return repository.Find(new { UserName = userName, RealmId = realmId });
        }

        public void InsertFavorite(FavoritesModel favorite)
        {
            // Insert fills favorite.Id with the new key, which later updates and deletes need.
            repository.Insert(favorite);
        }

        public void UpdateFavorite(FavoritesModel favorite)
        {
            repository.Update(favorite);
        }

        public void DeleteFavorite(FavoritesModel favorite)
        {
            repository.Delete(favorite);
        }
    }
}

/*
 * A plain data holder for a title, description and URL, scoped to a realm and user.
 */
namespace Intuit.FenriVex.QBOWinClient.Model
{
    public class FavoritesModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string RealmId { get; set; }
        public string UserName { get; set; }
    }
}

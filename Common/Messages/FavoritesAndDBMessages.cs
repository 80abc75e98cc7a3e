namespace Intuit.FenriVex.QBOWinClient.Common.Messages
{
    /// <summary>
    /// Writes a favorite to the database. Model is the FavoritesModel.
    /// </summary>
    public class FavoritesDBMessage
    {
        public enum Action
        {
            INSERT,
            UPDATE,
            DELETE
        }

        public FavoritesDBMessage(object model, Action action)
        {
            Model = model;
            actionRequest = action;
        }

        public object Model { get; set; }

        public Action actionRequest;
    }

    /// <summary>
    /// Message names the value to store, e.g. "UserName", "LastOpenedRealmID".
    /// </summary>
    public class UpdateDBMessage
    {
        public UpdateDBMessage(object message)
        {
            Message = message;
        }

        public object Message { get; set; }
    }

    /// <summary>
    /// Reads the stored value named MessageName for a user and realm.
    /// </summary>
    public class GetDataDBMessage
    {
        public GetDataDBMessage(string userName, string realmId, string name)
        {
            UserName = userName;
            RealmID = realmId;
            MessageName = name;
        }

        public string MessageName { get; set; }

        public string UserName { get; set; }

        public string RealmID { get; set; }
    }

    public class SaveAsFavoriteMessage
    {
    }

    public class ShowToolTipFavoriteMessage
    {
    }

    /// <summary>
    /// Message, when set, is the title for the Save As popup.
    /// </summary>
    public class ShowSaveAsPopupMessage
    {
        public object Message { get; set; }
    }

    /// <summary>
    /// Message, when set, is the title of the favorite to save.
    /// </summary>
    public class SaveFavoritesMessage
    {
        public object Message { get; set; }
    }

    public class CancelFavoritesMessage
    {
    }
}

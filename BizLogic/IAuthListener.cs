namespace Intuit.FenriVex.BizLogic.Authentication
{
    /// <summary>
    /// Told by OAuthHandler who is signed in to which company once a hydration has succeeded.
    /// </summary>
    public interface IAuthListener
    {
        void SetAuthIDandRealmID(string authId, string realmId, string userId);
    }
}

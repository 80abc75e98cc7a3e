/*
 * Receives authentication results, passes the auth ID and realm to the web cache manager, then
 * stores the realm and user on the shared analytics user.
 */
namespace Intuit.FenriVex.QBOWinClient.Model
{
    using BizLogic.Authentication;
    using Features.Analytics;

    public class QBAuthListener : IAuthListener
    {
        /// <summary>
        /// The interface is implemented explicitly, so this is reachable only through an
        /// IAuthListener reference.
        /// </summary>
        void IAuthListener.SetAuthIDandRealmID(string authId, string realmId, string userId) 
        {
            QBWebCacheManager.SetAuthParams(authId, realmId);
            SetUserDetailsForAnalytics(realmId, userId);
        }
        
        private static void SetUserDetailsForAnalytics(string realmId, string userId)
        {
            QBAnalyticsUser.Instance.RealmId = realmId;
            QBAnalyticsUser.Instance.UserId = userId;
        }
    }
}

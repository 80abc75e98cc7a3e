/*
 * Converts .NET cookies into CEF cookie objects, copying name, value, HttpOnly, Secure, domain and
 * path, and appends them to a caller-supplied collection, which is also returned.
 */
namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    using System.Collections.ObjectModel;
    using System.Net;
    using Intuit.FenriVex.QBOWinClient.Common.Constants;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;
    using Xilium.CefGlue;

    public static class QBCefUtils
    {
        /// <summary>
        /// Gets the cef cookie from collection.
        /// </summary>
        /// <param name="cookieColl">The cookie coll.</param>
        /// <param name="cefCookieColl">The cef cookie coll.</param>
        /// <returns>the cef cookie collection</returns>
        public static ObservableCollection<CefCookie> GetCefCookieFromCollection(CookieCollection cookieColl, ObservableCollection<CefCookie> cefCookieColl)
        {
            // Expiry and other cookie fields are not copied, so each CEF cookie keeps CefCookie
            // defaults for them.
            foreach (Cookie cookie in cookieColl)
            {
                CefCookie ck = new CefCookie();
                ck.Name = cookie.Name;
                ck.Value = cookie.Value;
                ck.HttpOnly = cookie.HttpOnly;
                ck.Secure = cookie.Secure;
                ck.Domain = cookie.Domain;
                ck.Path = cookie.Path;
                // With a null target the loop still builds each cookie but keeps none, and null is
                // returned.
                if (cefCookieColl != null)
                {
                    cefCookieColl.Add(ck);
                }
            }
            return cefCookieColl;
        }
    }
}

namespace Intuit.FenriVex.BizLogic.Authentication
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;

    /// <summary>
    /// The signed-in user: name, auth id, the company (realm) open and its web address, the
    /// user's company list and the flags the windows share. WindowManager stores the values in
    /// the database and reads them back at the next start.
    /// </summary>
    public static class UserInfo
    {
        private static string userName = string.Empty;
        private static string authId = string.Empty;
        private static string realmId = string.Empty;
        private static string baseUri = string.Empty;
        private static string currentCompanyLocale;
        private static Dictionary<string, bool> accountantRealms = new Dictionary<string, bool>();

        /// <summary>
        /// The user's companies, from the company list or from the database.
        /// </summary>
        public static List<RealmDetail> realmSelection;

        public static bool IsStaySignedInRequested { get; set; }

        public static bool IsAccountantLogin { get; set; }

        public static bool IsCompanySwitch { get; set; }

        public static bool OpenInNewWindowPreference { get; set; }

        /// <summary>
        /// The service version the last hydration reported.
        /// </summary>
        public static string QBOVersion { get; set; } = string.Empty;

        public static string LastLoggedInUserName { get; set; } = string.Empty;

        /// <summary>
        /// The per-install key of the cache files (see EncryptionHelpers.GetEncryptedKey).
        /// </summary>
        public static string EncKey { get; set; }

        public static string GetUserName()
        {
            return userName;
        }

        public static void SetUserName(string name)
        {
            userName = name;
        }

        internal static string GetAuthId()
        {
            return authId;
        }

        public static void SetAuthId(string id)
        {
            authId = id;
        }

        public static string GetRealmId()
        {
            return realmId;
        }

        public static void SetRealmId(string id)
        {
            realmId = id;
        }

        /// <summary>
        /// The web root of the company open, as the last hydration ended on (ends with "/").
        /// </summary>
        public static string GetBaseUri()
        {
            return baseUri;
        }

        internal static void SetBaseUri(string uri)
        {
            baseUri = uri;
        }

        /// <summary>
        /// The web root without its trailing "/" and without the cluster label in front of the
        /// host (letters followed by digits, such as "c25."), so paths starting with "/" can be
        /// appended.
        /// </summary>
        public static string GetBaseUriWithoutClusterInfo()
        {
            if (string.IsNullOrEmpty(baseUri))
            {
                return baseUri;
            }

            UriBuilder uri = new UriBuilder(baseUri);
            uri.Host = Regex.Replace(uri.Host, @"^[A-Za-z]+[0-9]+\.", string.Empty);
            return uri.Uri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// The base address the company list gives for the realm, or null for a realm not in the
        /// list.
        /// </summary>
        public static string GetRealmBaseUrl(string realm)
        {
            if (realmSelection != null)
            {
                foreach (RealmDetail realmDetail in realmSelection)
                {
                    if (realmDetail.realm == realm)
                    {
                        return realmDetail.baseUri;
                    }
                }
            }

            return null;
        }

        public static string GetCurrentCompanyLocale()
        {
            return currentCompanyLocale;
        }

        public static void SetCurrentCompanyLocale(string locale)
        {
            currentCompanyLocale = locale;
        }

        /// <summary>
        /// The locale saved until now: read before SetCurrentCompanyLocale stores the new one.
        /// </summary>
        public static string GetPreviousCompanyLocale()
        {
            return currentCompanyLocale;
        }

        public static bool IsAccountant(string realm)
        {
            bool isAccountant;
            return accountantRealms.TryGetValue(realm, out isAccountant) && isAccountant;
        }

        public static void SetIsAccountant(string realm, bool isAccountant)
        {
            accountantRealms[realm] = isAccountant;
        }

        /// <summary>
        /// A new dictionary on each call, with the names WindowManager reads back at start.
        /// </summary>
        public static Dictionary<string, string> GetCompleteUserInfoDictionary()
        {
            return new Dictionary<string, string>
            {
                { "UserName", userName },
                { "AuthId", authId },
                { "RealmId", realmId }
            };
        }

        public static Dictionary<string, string> GetUserRealmInfoDictionary()
        {
            return new Dictionary<string, string> { { "RealmId", realmId } };
        }

        /// <summary>
        /// Reads the company list reply,
        /// {"authId": "...", "companies": [{"realmId": "...", "companyName": "...", "baseUri": "...", "status": "..."}, ...]},
        /// into the user's auth id and realmSelection. A reply that does not read leaves both as
        /// they were and throws.
        /// </summary>
        public static void AccumulateRealmListXml(string realmListJson)
        {
            Dictionary<string, object> realmList = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(realmListJson);
            List<RealmDetail> realms = new List<RealmDetail>();
            foreach (Dictionary<string, object> company in (ArrayList)realmList["companies"])
            {
                realms.Add(new RealmDetail((string)company["realmId"], (string)company["companyName"], (string)company["baseUri"], (string)company["status"]));
            }

            authId = (string)realmList["authId"];
            realmSelection = realms;
        }

        public class RealmDetail
        {
            public RealmDetail(string realm, string companyName, string baseUri, string status)
            {
                this.realm = realm;
                this.CompanyName = companyName;
                this.baseUri = baseUri;
                this.status = status;
            }

            public string realm { get; private set; }

            public string CompanyName { get; private set; }

            public string baseUri { get; private set; }

            public string status { get; private set; }

            /// <summary>
            /// The name as the company lists show it: with the status in brackets when there is
            /// one.
            /// </summary>
            public string CompanyNameWithStatus
            {
                get
                {
                    if (string.IsNullOrEmpty(this.status))
                    {
                        return this.CompanyName;
                    }

                    return this.CompanyName + " (" + this.status + ")";
                }
            }
        }
    }
}

/*
 * Sends two authenticated GET requests to the online accounting service: one lists the realms
 * (companies) open to the current authorization, and one hydrates a chosen realm to collect its
 * cookies, its QBO-Version header and a base address. Each call first refreshes the static
 * authorizationHeaders through an authorization client and copies them onto a new request. It then
 * adds the intuit_gw_route header from URLConfig and a fresh intuit_tid, sends the request through
 * its own HttpClient, and wraps the reply in a QBORestClientHttpResponseMessage. Hosts and the app
 * token come from the QBOWebEnv given to the constructor, and optional query text comes from
 * URLConfig.
 */
namespace Intuit.FenriVex.BizLogic.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Net;
    using Intuit.FenriVex.QBOWinClient.Common.Constants;
    using HttpClientExtras;
    using Intuit.FenriVex.QBOWinClient.Common.Logging;
    using System.Configuration;
    using System.Security.Cryptography.X509Certificates;
    using Intuit.Spc.Authorization;


    public class QBORestClient
    {
        /// <summary>
        /// Read at call time, not copied, so a change to EnvironmentType on this shared object
        /// after construction changes the hosts used by later calls.
        /// </summary>
        private readonly QBOWebEnv _webEnv;
        /// <summary>
        /// Built around the AddProtectedResourceParameters callback and used as the inner handler
        /// of _client, so only requests sent through _client get those OAuth parameters; the two
        /// public methods send through HttpClient instances they create themselves.
        /// </summary>
        private readonly OAuthProtectedResourceMessageHandler _authenticator;
        private readonly HttpClient _client;
        private string _userAgent;
        /// <summary>
        /// Static, so one value is shared by every instance; it is written only by
        /// CheckAuthorizationHeaders and can be null after a check, which the two request methods
        /// handle differently.
        /// </summary>
        private static System.Net.WebHeaderCollection authorizationHeaders;

        private ILogService logService = new FileLogService(typeof(QBORestClient));

        /// <summary>
        /// When true, GetRealmListOAuth2 drops every query option it built and calls the realms
        /// endpoint on IUSHost instead.
        /// </summary>
        internal bool UseAlternateRealmSelectionAPI = false;

        public QBORestClient(QBOWebEnv webEnv)
        {
            this._webEnv = webEnv;
            
            this._authenticator = new OAuthProtectedResourceMessageHandler(AddProtectedResourceParameters);
            
            this._client = new HttpClient(this._authenticator);
            // This JSON Accept header goes only on requests sent through _client, not on the
            // per-call clients below.
            this._client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            this._userAgent = ConfigurationManager.AppSettings["UserAgent"];

            // A missing or empty UserAgent setting falls back to the built-in string.
            if (string.IsNullOrEmpty(this._userAgent))
            {
                this._userAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) IntuitEmbedded QBO-WIN/1.0.0 (QBOWeb)";
            }
        }

        /// <summary>
        /// Sent as a decimal string in xoauth_realm_id; it is 0 until a caller sets it.
        /// </summary>
        public UInt64 RealmId { get; set; }

        /// <summary>
        /// Each read makes a new GUID, so every request gets its own intuit_tid; if generation
        /// throws, a warning is logged and a fixed value is returned.
        /// </summary>
        public string TId
        {
            get
            {
                string tId;
                try
                {
                    tId = Guid.NewGuid().ToString();
                }
                catch (Exception ex)
                {
                    logService.Warn("QBORest::TId, handling exception: " + ex.Message);
                    tId = "D0A7E9AE-16BE-4B55-A67E-4A94F1D2F522";
                }

                return tId;
            }
        }

        /// <summary>
        /// Fills the OAuth parameter dictionary in place, overwriting any existing keys. App token
        /// and device id are strictly URL-encoded; the realm id is plain decimal digits. AppToken
        /// picks the production or development token by environment.
        /// </summary>
        private void AddProtectedResourceParameters(Dictionary<string, string> oauthParams)
        {
            oauthParams["xoauth_app_token"] = OAuthTools.UrlEncodeStrict(this._webEnv.AppToken);
            oauthParams["xoauth_device_id"] = OAuthTools.UrlEncodeStrict(this._webEnv.DeviceId);
            oauthParams["xoauth_realm_id"] = this.RealmId.ToString();
        }
        /// <summary>
        /// Obtains the realm list
        /// </summary>
        /// <returns>Returns a Tuple to including a http resonse message and http response content</returns>
        /// <example>GetRealmListOAuth2().Result.Item1.ToString() will give you http response message</example>
        /// <example>GetRealmListOAuth2().Result.Item2.ToString() will give you http response content</example>
        public async Task<Tuple<QBORestClientHttpResponseMessage, string>> GetRealmListOAuth2()
        {
            // Example: with getRealmListOptionalParams "a=1", getFirmAwareOptionalParams "b=2" and
            // a Golden environment, the result is QBOV3Host +
            // "rest/companies/v2?a=1&b=2&golden=true".
            string realmlistUri = this._webEnv.QBOV3Host + "rest/companies/v2";

            if (URLConfig.isKeyPresent("getRealmListOptionalParams"))
            {
                string getRealmListOptionalParams = URLConfig.URLMap["getRealmListOptionalParams"];
                if(!string.IsNullOrEmpty(getRealmListOptionalParams))
                {
                    realmlistUri = realmlistUri + "?" + getRealmListOptionalParams;
                }
            }
            //Check for Firm Attribute. if the attribute is present then turn true. if its not there OR set to false, then its false
            if (URLConfig.isKeyPresent("getFirmAwareOptionalParams"))
            {
                string getFirmAwareOptionalParams = URLConfig.URLMap["getFirmAwareOptionalParams"];
                if (!string.IsNullOrEmpty(getFirmAwareOptionalParams))
                {
                    // The separator depends on whether the earlier option already opened a query
                    // string, so each option can be set without the other.
                    if (realmlistUri.Contains("?"))
                    {
                        realmlistUri = realmlistUri + "&" + getFirmAwareOptionalParams;
                    }
                    else
                    {
                        realmlistUri = realmlistUri + "?" + getFirmAwareOptionalParams;
                    }
                }
            }
            
            if (this._webEnv.EnvironmentType == QBOWebEnvironmentType.Golden)
            {
            	// Only the Golden environment gets this extra parameter; a non-empty
            	// goldenClusterParams setting replaces the default text.
            	string goldenClusterParams = "golden=true";
            	
                if (URLConfig.isKeyPresent("goldenClusterParams"))
                {
                    string goldenClusterOverride = URLConfig.URLMap["goldenClusterParams"];
                    if (!string.IsNullOrEmpty(goldenClusterOverride))
                    {
                        goldenClusterParams = goldenClusterOverride;	
                    }
                }
                
                if (realmlistUri.Contains("?"))
                {
                    realmlistUri = realmlistUri + "&" + goldenClusterParams;
                }
                else
                {
                    realmlistUri = realmlistUri + "?" + goldenClusterParams;
                }

            }

            if (UseAlternateRealmSelectionAPI == true)
            {
                // This replaces the whole URI, so the optional, firm-aware and golden parameters
                // above do not reach this endpoint.
                realmlistUri = this._webEnv.IUSHost + "v1/users/me/realms";
            }

            // Authorization is fetched again before each call, so the headers reflect the state at
            // send time.
            QBORestClient.CheckAuthorizationHeaders();

            // A plain client without the OAuth handler: authorization comes only from the copied
            // headers.
            HttpClient getRealmListClient = new HttpClient();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, realmlistUri);
            // Replaced by SendAsync. A send exception is not caught in this method and surfaces
            // through the returned task.
            HttpResponseMessage resp = new HttpResponseMessage();

            // With no authorization headers (signed out) the request goes without them, and the
            // service's refusal is reported below as a failed status.
            foreach (string key in authorizationHeaders ?? new System.Net.WebHeaderCollection())
            {
                request.Headers.Add(key, authorizationHeaders[key]);
            }
            QBORestClient.AddDefaultHeaders(request.Headers);
            request.Headers.Add("intuit_tid", this.TId);

            resp = await getRealmListClient.SendAsync(request);

            // do error handling here - check if Authenticate Header is expected WWW-Authenticate = realm  
            // as of writing this code, if wrong creds or not entitled, it was throwing Unauthorized
            // alternatively, we would have to throw www-authenticate header check
            QBORestClientHttpResponseMessage respMessage = new QBORestClientHttpResponseMessage(resp, QBORestClientHttpResponseMessage.MethodName.RealmSelection);

            // check if the response was a 200   OK message
            if (!resp.IsSuccessStatusCode)
            {
                // On any non-2xx status, Unknown replaces whatever problem the wrapper parsed from
                // WWW-Authenticate, and the content slot is empty.
                logService.Error("QBORest::GetRealmListOAuth2(), Get realm list call failed, status code: " + resp.StatusCode.ToString());

                respMessage.oauthProbVal = QBORestClientHttpResponseMessage.OauthProblem.Unknown;
                respMessage.IsStatusCodeSuccess = false;

                return new Tuple<QBORestClientHttpResponseMessage, string>(respMessage, string.Empty);
            }

            // The body is handed back as a raw string; parsing is left to the caller.
            string realmlistContent = await resp.Content.ReadAsStringAsync(); 

            return new Tuple<QBORestClientHttpResponseMessage, string>(respMessage, realmlistContent);
        }
        /// <summary>
        /// Performs the account hydration call which gets the requisite cookies back.
        /// </summary>
        /// <param name="strRealmId">realmId</param>
        /// <param name="userRealm">userRealmId</param>
        /// <returns>returns a tuple</returns>
        /// <example>OAuth2Hydration().Result.Item1.ToString() will give you the cookie collection</example>
        /// <example>OAuth2Hydration().Result.Item2.ToString() will give you the http response message</example>
        /// <example>OAuth2Hydration().Result.Item3.ToString() will give you the QBO version</example>
        /// <example>OAuth2Hydration().Result.Item4.ToString() will give you the base URI</example>
        /// <example>OAuth2Hydration().Result.Item5.ToString() will give you either the exception or null</example>
        public async Task<Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, string, Exception>> OAuth2Hydration(string strRealmId, string userRealm)
        {
            //For TLS 1.2 support, set SecurityProtocol on ServicePointManager
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Example: realm "123" with userRealm "456" and no override gives QBOV3Host +
            // "v1/company/123/auth/hydrate?userRealmId=456&gotopage=/homepage"; with no userRealm
            // it ends "/hydrate?gotopage=/homepage".
            string hydrationUri = this._webEnv.QBOV3Host + "v1/company/" + strRealmId + "/auth/hydrate";
            if (!string.IsNullOrEmpty(userRealm))
            {
                //Default to using userRealmId
                string userRealmIdentifier = "userRealmId";
                
                if(URLConfig.isKeyPresent("UserRealmIdentifier"))
                {
                    // When the key exists, its value is used as it stands, even if empty.
                    userRealmIdentifier = URLConfig.URLMap["UserRealmIdentifier"];
                }
                hydrationUri = hydrationUri + "?" + userRealmIdentifier + "=" + userRealm + "&gotopage=/homepage";
            }
            else
            {
                hydrationUri = hydrationUri + "?gotopage=/homepage";
            }
            // A malformed realm string makes this constructor throw before any request is sent.
            Uri uri = new Uri(hydrationUri);
            
                QBORestClient.CheckAuthorizationHeaders();
                // With no authorization, no request is sent; the caller gets null cookies, a null
                // response message, empty strings and no exception.
                if (QBORestClient.authorizationHeaders == null)
                {
                   return new Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, string, Exception>(null, null, String.Empty, String.Empty, null);
                }

                CookieCollection cookieCollection = null;
            HttpResponseMessage resp = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            CookieContainer cookieContainer = null;
            QBORestClientHttpResponseMessage respMessage = null;
            // Each call uses a fresh CookieContainer owned by this handler, so the cookies read
            // back after the send come only from this hydrate exchange.
            HttpClientHandler clientHander = new HttpClientHandler();
            Exception newException = null;
            cookieContainer = new CookieContainer();
            clientHander.CookieContainer = cookieContainer;

            HttpClient hydrateClient = new HttpClient(clientHander);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,uri);

            foreach (string key in QBORestClient.authorizationHeaders)
            {
                    request.Headers.Add(key, QBORestClient.authorizationHeaders[key]);
            }
            QBORestClient.AddDefaultHeaders(request.Headers);
            request.Headers.Add("intuit_tid", this.TId);
            // Only the send is guarded; a failure here is kept in newException and returned
            // instead of thrown.
            try
            {
                resp = await hydrateClient.SendAsync(request);
            }
            catch (Exception ex)
            {
                // After a send failure resp is still the placeholder: the hydrate reads as failed
                // and the exception is returned with it.
                respMessage = new QBORestClientHttpResponseMessage(resp, QBORestClientHttpResponseMessage.MethodName.Hydrate);
                newException = ex;    
            }

            // Reached when the send did not throw, so the wrapper reflects the real response.
            if (respMessage == null)
            {
                respMessage = new QBORestClientHttpResponseMessage(resp, QBORestClientHttpResponseMessage.MethodName.Hydrate);
            }

            string qboVersion = string.Empty;
                // The base address is taken from the request's URI after the send.
                Uri lastUri = request.RequestUri;
                string baseUri = String.Empty;
                if (lastUri != null)
                {
                    baseUri = lastUri.ToString();
                }

                if (baseUri.Contains("/app/homepage"))
                {
                    baseUri = baseUri.Substring(0, baseUri.IndexOf("app/homepage"));
                }
                else
                {
                    // Environments not listed here, such as Perf, keep the full request URI as the
                    // base.
                    switch (this._webEnv.EnvironmentType)
                    {
                        case QBOWebEnvironmentType.Prod:
                            baseUri = "https://qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.QA:
                        case QBOWebEnvironmentType.QA2:
                            baseUri = "https://qa.qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.E2E:
                            baseUri = "https://e2e.qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.Golden:
                            baseUri = "https://golden.qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.Silver_Develop:
                            baseUri = "https://silver-develop.qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.Silver_Master:
                            baseUri = "https://silver-master.qbo.vendor.example/";
                            break;
                        case QBOWebEnvironmentType.Silver_Release:
                            baseUri = "https://silver-release.qbo.vendor.example/";
                            break;
                    }
                }
                try
                {
                    IEnumerable<string> versionValues;
                    if (resp.Headers.TryGetValues("QBO-Version", out versionValues))
                    {
                        using (IEnumerator<string> versionEnumerator = versionValues.GetEnumerator())
                        {
                            // The first header value wins; a header present with no values gives
                            // "1.0", and a missing header leaves the version empty.
                            qboVersion = versionEnumerator.MoveNext() ? versionEnumerator.Current : "1.0";
                        }
                    }
                }
                catch (Exception ex)
                {
                    logService.Info("QBORest::OAuth2Hydration(), Unable to get QBO Version from hydration header, Exception:" + ex.Message);
                }

            // A send exception leaves resp as the 503 placeholder, so it always ends here, with
            // the exception in the last slot.
            if (!resp.IsSuccessStatusCode)
            {
                logService.Error("QBORest::OAuth2Hydration(), Hydrate call failed, status code: " + resp.StatusCode.ToString());

                respMessage.oauthProbVal = QBORestClientHttpResponseMessage.OauthProblem.Unknown;
                respMessage.IsStatusCodeSuccess = false;

                return new Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, string, Exception>(null, respMessage, string.Empty, string.Empty, newException);
            }

            // Only cookies whose domain and path match the original hydrate URI are returned.
            cookieCollection = cookieContainer.GetCookies(uri);


            if (newException != null)
            {
                baseUri = String.Empty;
            }

            return new Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, string, Exception>(cookieCollection, respMessage, qboVersion, baseUri, newException);
	}

        /// <summary>
        /// Every request from this class carries the intuit_gw_route value taken from URLConfig.
        /// </summary>
        private static void AddDefaultHeaders(System.Net.Http.Headers.HttpRequestHeaders requestHeaders)
        {
            string intuit_gw_route = URLConfig.URLMap["intuit_gw_route"];
            requestHeaders.Add("intuit_gw_route", intuit_gw_route);
        }

        /// <summary>
        /// Creates a new authorization client on each call and writes its headers into the static
        /// field, replacing the value for every instance.
        /// </summary>
        private static void CheckAuthorizationHeaders()
        {
            AuthorizationClient authorizationClient = AuthorizationClientFactory.CreateAuthorizationClient();

            authorizationClient.CheckAuthorization(out authorizationHeaders);
        }
    }
}

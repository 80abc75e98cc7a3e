/*
 * Turns an HTTP response into a small result object: its status code, whether it is 2xx, its
 * reason phrase, and an OAuth problem category. For 401 and 400 replies, the constructor splits
 * the WWW-Authenticate header on '=' and takes the quoted value in the third piece as an error
 * code. How that code maps to a category depends on which call produced the response (the
 * MethodName). Any case not matched leaves the category at AllOk.
 */
namespace Intuit.FenriVex.BizLogic.Authentication
{   using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    public class QBORestClientHttpResponseMessage
    {
        /// <summary>
        /// Tells the constructor which call produced the response, because the same error code maps
        /// to a different problem for Activate and for GetToken.
        /// </summary>
        public enum MethodName
        {
            Activate,
            GetToken,
            Hydrate,
            RealmSelection
        }

        public enum OauthProblem
        {
            AllOk,
            WrongUserIdPwd,
            AccountNotEntitled,
            NotAuthorizedToAccessRealm,
            parameterRejected,
            Unknown
        }

        public HttpStatusCode StatusCode;
        public bool IsStatusCodeSuccess;
        public string ReasonPhrase;

        /// <summary>
        /// Fields not set by a constructor keep the default: AllOk, the first OauthProblem member.
        /// </summary>
        public OauthProblem oauthProbVal;

        /// <summary>
        /// Builds an all-success result without any response.
        /// </summary>
        public QBORestClientHttpResponseMessage()
        {
            this.oauthProbVal = OauthProblem.AllOk;
            this.StatusCode = HttpStatusCode.OK;
            this.IsStatusCodeSuccess = true;
            this.ReasonPhrase = "Ok";
        }

        /// <summary>
        /// Status, success flag and reason phrase are copied as they are; oauthProbVal is set only
        /// on the 401 and 400 paths below, so any other status keeps AllOk.
        /// </summary>
        public QBORestClientHttpResponseMessage(HttpResponseMessage resp, MethodName method)
        {
            this.StatusCode = resp.StatusCode;
            this.IsStatusCodeSuccess = resp.IsSuccessStatusCode;
            this.ReasonPhrase = resp.ReasonPhrase;
            if (resp.StatusCode == HttpStatusCode.Unauthorized)
            {
                string wwwAuthHeader = resp.Headers.WwwAuthenticate.ToString();
                string []authHeaderParts = wwwAuthHeader.Split(new char [] {'='});
                // parse the auth Header and figure out exactly teh error reason
                
                // now check what is the error reason             
                string errorPart = String.Empty;
                
                if (authHeaderParts.Length > 2)
                {
                    if (authHeaderParts[2].IndexOf(',') > 2)
                    {
                        // Example: third piece "\"abc\", x" has its comma at index 5, so
                        // Substring(1, 3) gives abc, without the quotes.
                        errorPart = authHeaderParts[2].Substring(1, authHeaderParts[2].IndexOf(',') - 2);
                    }
                    else
                    {
                        // With no comma the piece is the last value, so its own length less the
                        // two quotes is taken.
                        errorPart = authHeaderParts[2].Substring(1, authHeaderParts[2].Length - 2); 
                    }

                }
                else
                {
                    // With two or fewer pieces the last piece is the only value; its quotes are
                    // dropped.
                    errorPart = authHeaderParts[authHeaderParts.Length - 1].Trim('"');

                }

                switch(errorPart)
                {
                    case "xoauth_account_not_entitled":
                        {
                            // For Hydrate or RealmSelection this code sets nothing, so AllOk
                            // stays.
                            if(method == MethodName.Activate)
                            {
                                this.oauthProbVal = OauthProblem.AccountNotEntitled;
                            }
                            else if (method == MethodName.GetToken)
                            {
                                this.oauthProbVal = OauthProblem.NotAuthorizedToAccessRealm;
                            }

                        }
                        break;
                    case "xoauth_invalid_credentials":
                        this.oauthProbVal = OauthProblem.WrongUserIdPwd;
                        break;

                    // Unrecognised codes are reported as Unknown.
                    default:
                        // An empty header splits into one empty piece, which lands here as
                        // Unknown.
                        this.oauthProbVal = OauthProblem.Unknown;
                        break;
                        
                }
            }
            else if (resp.StatusCode == HttpStatusCode.BadRequest)
            {
                string wwwAuthHeader = resp.Headers.WwwAuthenticate.ToString();
                string[] authHeaderParts = wwwAuthHeader.Split(new char[] { '=' });
                string errorPart = String.Empty;
                // Only a quoted value followed by a comma in the third piece is read; otherwise
                // errorPart stays empty and no case matches.
                if (authHeaderParts.Length > 2 && authHeaderParts[2].IndexOf(',') > 1)
                {
                    errorPart = authHeaderParts[2].Substring(1, authHeaderParts[2].IndexOf(',') - 2);
                }

                switch (errorPart)
                {
                    case "parameter_rejected":
                        {
                            // parameter_rejected sets a problem only for Activate; any other
                            // method keeps AllOk.
                            if (method == MethodName.Activate)
                            {
                                this.oauthProbVal = OauthProblem.parameterRejected;
                            }
                        }
                        break;
                }
            }
        }
         
        /// <summary>
        /// The status code, its success (2xx) and its description are copied.
        /// </summary>
        public QBORestClientHttpResponseMessage(HttpWebResponse resp, MethodName method)
        {
            // No header is parsed on this path, so oauthProbVal keeps AllOk whatever the status.
            this.StatusCode = resp.StatusCode;
            // Example: 204 counts as success, while 199 and 302 do not.
            this.IsStatusCodeSuccess = (int)resp.StatusCode >= 200 && (int)resp.StatusCode <= 299;
            this.ReasonPhrase = resp.StatusDescription;
        }
    }
}

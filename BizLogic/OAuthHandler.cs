namespace Intuit.FenriVex.BizLogic.Authentication
{
    using System;
    using System.Configuration;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// The signed-in user's calls to the online service: the company list, and the hydration that
    /// opens a company. Each call goes through a QBORestClient for the environment named by the
    /// QboEnvironment app setting (Prod when absent).
    /// </summary>
    public static class OAuthHandler
    {
        /// <summary>
        /// The company list reply (see UserInfo.AccumulateRealmListXml).
        /// </summary>
        public static Task<Tuple<QBORestClientHttpResponseMessage, string>> GetRealmDetailsJsonString()
        {
            return CreateRestClient().GetRealmListOAuth2();
        }

        /// <summary>
        /// Hydrates the company. The realm becomes the one open before the request is sent, as
        /// QBCefLaunch.SwitchCompany sets it, so the shell built meanwhile knows it. On success the
        /// web root the hydration ended on becomes the base URI, and the listener is told the auth
        /// id, realm and user name. Returns the cookies, the status, the service version and any
        /// swallowed send error.
        /// </summary>
        public static async Task<Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, Exception>> PerformOAuth2Hydration(string realmId, IAuthListener listener)
        {
            UserInfo.SetRealmId(realmId);
            Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, string, Exception> hydration = await CreateRestClient().OAuth2Hydration(realmId, string.Empty);

            if (hydration.Item2 != null && hydration.Item2.IsStatusCodeSuccess)
            {
                if (!string.IsNullOrEmpty(hydration.Item4))
                {
                    UserInfo.SetBaseUri(hydration.Item4);
                }

                listener.SetAuthIDandRealmID(UserInfo.GetAuthId(), realmId, UserInfo.GetUserName());
            }

            return new Tuple<CookieCollection, QBORestClientHttpResponseMessage, string, Exception>(hydration.Item1, hydration.Item2, hydration.Item3, hydration.Item5);
        }

        /// <summary>
        /// The string resource key of the message to show for a failed reply.
        /// </summary>
        public static string GetMessagedetailForResponseStatus(QBORestClientHttpResponseMessage response)
        {
            if (response != null && response.oauthProbVal == QBORestClientHttpResponseMessage.OauthProblem.WrongUserIdPwd)
            {
                return "StrErrorWrongUserIdPwdMessage";
            }

            return "StrErrorUnknownErrorMessage";
        }

        private static QBORestClient CreateRestClient()
        {
            QBOWebEnvironmentType environmentType;
            Enum.TryParse(ConfigurationManager.AppSettings["QboEnvironment"], true, out environmentType);
            return new QBORestClient(new QBOWebEnv { EnvironmentType = environmentType });
        }
    }
}

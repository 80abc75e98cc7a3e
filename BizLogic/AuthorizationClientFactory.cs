namespace Intuit.FenriVex.BizLogic.Authentication
{
    using Intuit.Spc.Authorization;

    /// <summary>
    /// Hands out the one sign-in client of the process: the client WindowManager signs in with is
    /// the one the request handler completes the sign-in on and the one QBORestClient takes its
    /// authorization headers from.
    /// </summary>
    public static class AuthorizationClientFactory
    {
        private static readonly object clientLock = new object();

        private static AuthorizationClient authorizationClient;

        public static AuthorizationClient CreateAuthorizationClient()
        {
            lock (clientLock)
            {
                if (authorizationClient == null)
                {
                    authorizationClient = new AuthorizationClient();
                }

                return authorizationClient;
            }
        }

        /// <summary>
        /// Forgets the client and the sign-in it holds; the next CreateAuthorizationClient starts
        /// signed out.
        /// </summary>
        public static void DeleteAuthClientData()
        {
            lock (clientLock)
            {
                authorizationClient = null;
            }
        }
    }
}

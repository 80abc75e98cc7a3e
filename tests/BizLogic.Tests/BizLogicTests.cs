using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Constants;
using QBOServiceStandIn;
using Xunit;

namespace QBOWinClient.Tests
{
    public class BizLogicTests : IDisposable
    {
        /// <summary>
        /// Keeps the arguments of the last call; Told stays null when the listener is never called,
        /// which the unreachable-service test checks.
        /// </summary>
        class RecordingListener : IAuthListener
        {
            public string[] Told;

            public void SetAuthIDandRealmID(string authId, string realmId, string userId)
            {
                Told = new[] { authId, realmId, userId };
            }
        }

        /// <summary>
        /// The tests expect these values back. code-1 is the code in the sign-in redirect, auth-7
        /// is the auth ID the listener is told, and 84.1 comes back as Item3 of the hydration
        /// result.
        /// </summary>
        readonly ServiceStandIn service = new ServiceStandIn("code-1", "auth-7", "84.1");

        public BizLogicTests()
        {
            QBOWebEnv.QBOV3HostSetting = service.BaseAddress;
            // As config.json sets it.
            URLConfig.AddToMap("intuit_gw_route", "default");
            // The factory is called statically and outlives this instance, so data a previous test
            // left is cleared before signing in again.
            AuthorizationClientFactory.DeleteAuthClientData();
            AuthorizationClientFactory.CreateAuthorizationClient()
                .SignInWithWebAuthorizationResponseAsync(new Uri("https://oauth.example/nativeredirect/v1?code=code-1")).Wait();
        }

        public void Dispose()
        {
            service.Dispose();
        }

        [Fact]
        public async Task CompanyList_ThenHydrateTheSecond_OpensItAndTellsTheListener()
        {
            service.AddCompany("1001", "Alpha", "");
            service.AddCompany("1002", "Beta", "");
            UserInfo.SetUserName("user@example");

            var list = await OAuthHandler.GetRealmDetailsJsonString();
            UserInfo.AccumulateRealmListXml(list.Item2);

            Assert.True(list.Item1.IsStatusCodeSuccess);
            Assert.Equal(new[] { "Alpha", "Beta" }, UserInfo.realmSelection.Select(r => r.CompanyNameWithStatus));

            var listener = new RecordingListener();
            // realmSelection[1] is Beta, added with realm 1002, so the realm ID and the listener's
            // second value must both be 1002.
            var hydration = await OAuthHandler.PerformOAuth2Hydration(UserInfo.realmSelection[1].realm, listener);

            Assert.True(hydration.Item2.IsStatusCodeSuccess);
            Assert.NotNull(hydration.Item1["session_id"]);
            Assert.Equal("84.1", hydration.Item3);
            Assert.Null(hydration.Item4);
            Assert.Equal("1002", UserInfo.GetRealmId());
            Assert.Equal(service.BaseAddress, UserInfo.GetBaseUri());
            Assert.Equal(new[] { "auth-7", "1002", "user@example" }, listener.Told);
        }

        [Fact]
        public async Task InvalidCredentials401_ReadsAsWrongUserIdPwd_WithItsMessageKey()
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, service.BaseAddress + "rest/companies/v2");
                request.Headers.Add("Authorization", "Bearer code-0");
                var reply = new QBORestClientHttpResponseMessage(await client.SendAsync(request), QBORestClientHttpResponseMessage.MethodName.RealmSelection);

                Assert.False(reply.IsStatusCodeSuccess);
                Assert.Equal(QBORestClientHttpResponseMessage.OauthProblem.WrongUserIdPwd, reply.oauthProbVal);
                Assert.Equal("StrErrorWrongUserIdPwdMessage", OAuthHandler.GetMessagedetailForResponseStatus(reply));
            }

            // A header with the error code as its only parameter.
            var alone = new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
            alone.Headers.WwwAuthenticate.Add(new System.Net.Http.Headers.AuthenticationHeaderValue("OAuth", "oauth_problem=\"xoauth_invalid_credentials\""));
            Assert.Equal(QBORestClientHttpResponseMessage.OauthProblem.WrongUserIdPwd,
                new QBORestClientHttpResponseMessage(alone, QBORestClientHttpResponseMessage.MethodName.RealmSelection).oauthProbVal);
        }

        [Fact]
        public async Task CompanyList_WhenSignedOut_IsAFailedStatus()
        {
            // Undoes the sign-in the constructor made.
            AuthorizationClientFactory.DeleteAuthClientData();

            var list = await OAuthHandler.GetRealmDetailsJsonString();

            Assert.False(list.Item1.IsStatusCodeSuccess);
            Assert.Equal(string.Empty, list.Item2);
        }

        [Fact]
        public async Task Hydrate_WhenTheServiceCannotBeReached_FailsInsteadOfReadingAsOk()
        {
            service.AddCompany("1001", "Alpha", "");
            service.Dispose();

            var listener = new RecordingListener();
            var hydration = await OAuthHandler.PerformOAuth2Hydration("1001", listener);

            Assert.False(hydration.Item2.IsStatusCodeSuccess);
            Assert.IsType<HttpRequestException>(hydration.Item4);
            Assert.Null(listener.Told);
        }
    }
}

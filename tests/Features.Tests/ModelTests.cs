/*
 * Drives the model layer's per-process statics in a fixed order: the configuration manager, the
 * web cache manager, the sign-up window controller and localization. ByNameOrderer runs the tests
 * alphabetically, so test A sees the start-up state before any configuration is read. Tests B and
 * C each load one section of the inline Config and then initialize the part that uses it. Each
 * test creates its own MessageProvider and records the messages that part sends. The configuration
 * is injected through reflection on the private field configDictionary and on private reader
 * methods named by string, so renaming them breaks these tests only at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.BizLogic.Security;
using Intuit.FenriVex.QBOWinClient.Common;
using Intuit.FenriVex.QBOWinClient.Common.Messages;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Model;
using Xunit;

namespace QBOWinClient.Tests
{
    // The configuration, the cache manager and the sign-up controller are per process: the
    // start-up without config.json runs first, then the tests that hand the configuration
    // manager a configuration the way its reader fills it from config.json.
    [TestCaseOrderer("QBOWinClient.Tests.ByNameOrderer", "Features.Tests")]
    public class ModelTests
    {
        // config.json as the configuration manager parses it once decrypted (test values only).
        private const string Config = @"{
  ""QBOWebCachingManager"": {
    ""QBO_ENABLE_WEBVIEW_CACHE"": ""YES"", ""QBO_CACHE_EXPIRE_TIMEINTERVAL"": ""120"",
    ""QBO_CACHE_DELETE_TIMEINTERVAL"": ""1296000"", ""QBO_EXCLUDE_POST_REQUESTS"": ""NO"",
    ""QBO_UI_CACHE_PATTERNS"": { ""JS"": "".js"" },
    ""QBO_DATA_CACHE_PATTERNS"": { ""PREFERENCES"": ""/api/preferences"" },
    ""QBO_DATA_CACHE_VERSIONED_PATTERNS"": {},
    ""QBO_CACHE_DOMAINS"": { ""LOCAL"": ""localhost"" },
    ""QBO_REFRESH_EXCLUDE_PATTERNS"": { ""SYNC"": ""/api/blobsync"" },
    ""QBO_EXCLUDE_CACHE_PATTERNS"": { ""NOCACHE"": ""nocache"" } },
  ""QBOFTUWindowController"": {
    ""QBO_SIGNUP_URL_QA"": ""http://localhost/signup/qa"", ""QBO_SIGNUP_URL_E2E"": ""http://localhost/signup/e2e"",
    ""QBO_SIGNUP_URL_PROD"": ""http://localhost/signup/start?sc=WIN"",
    ""QBO_BROWSER_SIGNUP_URL_QA"": ""http://localhost/b/qa"", ""QBO_BROWSER_SIGNUP_URL_E2E"": ""http://localhost/b/e2e"",
    ""QBO_BROWSER_SIGNUP_URL_PROD"": ""http://localhost/b/prod"",
    ""QBO_GLOBAL_SIGNUP_URL_QA"": ""http://localhost/signup/country"", ""QBO_GLOBAL_SIGNUP_URL_E2E"": ""http://localhost/signup/country"",
    ""QBO_GLOBAL_SIGNUP_URL_PROD"": ""http://localhost/signup/country"",
    ""QB_SIGNUP_LAUNCH_EXTERNAL_URL_PATTERNS"": { ""TERMS"": ""/legal/"" },
    ""QB_SIGNUP_SIGN_IN_URL_PATTERNS"": { ""SIGNIN"": ""/signin"" },
    ""QB_SIGNUP_URL_PATTERNS"": { ""SIGNUP"": ""/signup/"" } }
}";

        static ModelTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// Stores the whole parsed Config in the manager's private configDictionary, then calls the
        /// named private static reader with the same text as a JsonValue. For example,
        /// "ReadQBOWebCachingConfigData" fills the cache settings. A wrong reader name makes
        /// GetMethod return null, and the Invoke then throws.
        /// </summary>
        private static void ReadConfigSection(string reader)
        {
            Type manager = typeof(QBOConfigurationManager);
            manager.GetField("configDictionary", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Config));
            manager.GetMethod(reader, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { JsonValue.Parse(Config) });
        }

        [Fact]
        public void A_StartUpWithoutConfigFile_KeepsTheDefaults()
        {
            var provider = new MessageProvider();

            // Everything is initialized without any configuration section read, with "Prod" as the
            // environment.
            QBOConfigurationManager.InitializeConfigProperties(provider);
            QBWebCacheManager.Initialize(provider);
            QBOFTUWindowController.Initialize(provider, "Prod");

            // With no configuration loaded, even a .js request is not cached.
            Assert.False(QBWebCacheManager.ShouldCacheThisRequest("http://localhost/app/main.js", "GET"));
            // This default sign-up URL differs from Config's production URL, which shows that the
            // configuration was not applied.
            Assert.Equal("http://signup.example/app-signup/?sc=QBO-WEB-MAC#online", QBOFTUWindowController.GetSignUpUrl());
        }

        [Fact]
        public void B_WebCache_CachesByPattern_PostClearsTheRealmDataCache()
        {
            var provider = new MessageProvider();
            var browserMessages = new List<string>();
            provider.Register<BrowserProcessMessage>(m => browserMessages.Add(m.MessageName));
            // Loads the caching section: caching on, ".js" as a UI pattern, "/api/preferences" as
            // a data pattern, localhost as the cache domain, "nocache" as an exclusion, and POSTs
            // not excluded.
            ReadConfigSection("ReadQBOWebCachingConfigData");
            QBWebCacheManager.Initialize(provider);
            EncryptionHelpers.GetEncryptedKey();
            ((IAuthListener)new QBAuthListener()).SetAuthIDandRealmID("auth1", "9130", "User1");
            const string data = "http://localhost/api/preferences?id=1";
            const string asset = "http://localhost/app/main.js";

            Assert.True(QBWebCacheManager.ShouldCacheThisRequest(asset, "GET"));
            Assert.True(QBWebCacheManager.ShouldCacheThisRequest(data, "GET"));
            // This path ends in .js but is refused because it contains the "nocache" exclusion
            // pattern.
            Assert.False(QBWebCacheManager.ShouldCacheThisRequest("http://localhost/app/nocache/main.js", "GET"));
            // Nothing has been written yet, so no cached response is available.
            Assert.False(QBWebCacheManager.ShouldUseCachedResponse(data));
            // Each resource is written by notifying a QBWebCacheRequestMessage whose file name is
            // the URL's cache file name plus a suffix, carrying three bytes of data.
            foreach (string url in new[] { data, asset })
            {
                // As QBCefWebRequestClient hands a loaded resource to the cache writer.
                provider.Notify(new QBWebCacheRequestMessage { CacheFileName = QBWebCacheManager.GetCachedFileFullName(url) + "N06MA1", CacheFileData = new MemoryStream(new byte[] { 1, 2, 3 }) });
            }
            // The writes complete asynchronously, so the test polls up to 50 times at 100 ms for
            // both entries to become usable.
            for (int i = 0; i < 50 && !(QBWebCacheManager.ShouldUseCachedResponse(data) && QBWebCacheManager.ShouldUseCachedResponse(asset)); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(QBWebCacheManager.ShouldUseCachedResponse(data));

            // A POST is not cached, but it clears the realm's data cache: the preferences entry
            // stops being served and the browser is told "PostRequestExecuted".
            Assert.False(QBWebCacheManager.ShouldCacheThisRequest("http://localhost/api/invoice", "POST"));
            Assert.False(QBWebCacheManager.ShouldUseCachedResponse(data));
            Assert.Equal(new[] { "PostRequestExecuted" }, browserMessages);
            // The UI asset survives the POST's clear.
            Assert.True(QBWebCacheManager.ShouldUseCachedResponse(asset));

            // The complete clear for the current realm, including the DB, also drops the UI asset.
            Assert.True(QBWebCacheManager.ClearCacheRequest(QBWebCacheManager.ClearCacheOptions.CURRENTREALMCOMPLETECACHEINCLUDINGDB));
            Assert.False(QBWebCacheManager.ShouldUseCachedResponse(asset));
        }

        [Fact]
        public void C_SignUpWindow_TellsConfiguredUrlsApart()
        {
            var provider = new MessageProvider();
            var childWindows = new List<ShowChildWindowMessage>();
            provider.Register<ShowChildWindowMessage>(m => childWindows.Add(m));
            // Loads only the sign-up section, then initializes the controller for "Prod".
            ReadConfigSection("ReadQBOFTUWindowControllerConfigData");
            QBOFTUWindowController.Initialize(provider, "Prod");
            bool signIn, setUp;

            // A URL matching the sign-in pattern is handled and sets signIn.
            Assert.True(QBOFTUWindowController.HandleUrlRequest("http://localhost/signin?x=1", out signIn, out setUp));
            Assert.True(signIn);
            // The redirect_to_qbo query is not among Config's patterns, yet it is handled and sets
            // only setUp.
            Assert.True(QBOFTUWindowController.HandleUrlRequest("http://localhost/done?redirect_to_qbo=1", out signIn, out setUp));
            Assert.True(setUp && !signIn);
            // "/legal/" is an external-launch pattern: the URL is handled, neither flag is set,
            // and no child window is opened.
            Assert.True(QBOFTUWindowController.HandleUrlRequest("http://localhost/legal/terms", out signIn, out setUp));
            Assert.False(signIn || setUp);
            Assert.Empty(childWindows);
            // A URL matching no pattern is not handled.
            Assert.False(QBOFTUWindowController.HandleUrlRequest("http://localhost/home", out signIn, out setUp));

            // A "/signup/" URL opens one child window with the configured Prod sign-up URL rather
            // than the requested one, and marks sign-up as active.
            Assert.True(QBOFTUWindowController.HandleUrlRequest("http://localhost/signup/other", out signIn, out setUp));
            ShowChildWindowMessage signUp = Assert.Single(childWindows);
            Assert.Equal("http://localhost/signup/start?sc=WIN", signUp.Message);
            Assert.True(QBOFTUWindowController.IsSignUpActive);
        }

        [Fact]
        public void D_Localization_OverlaysTheLocaleFileOnTheBaseFile()
        {
            // The string files are written under the test's base directory in Resources/Strings.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Strings");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Resources.json"), "{\"StrSignIn\":\"Sign in\",\"StrCancel\":\"Cancel\"}");
            File.WriteAllText(Path.Combine(folder, "Resources.fr-CA.json"), "{\"StrCancel\":\"Annuler\",\"StrOnlyFr\":\"Oui\"}");
            try
            {
                // The folder is deleted right after Initialize, so the assertions show the strings
                // were loaded into memory during Initialize.
                LocalizationManager.Initialize("fr-CA");
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // StrSignIn exists only in the base file, StrCancel is overridden by fr-CA, and
            // StrOnlyFr exists only in the locale file but is still added.
            Assert.Equal("Sign in", LocaleResources.Strings["StrSignIn"]);
            Assert.Equal("Annuler", LocaleResources.Strings["StrCancel"]);
            Assert.Equal("Oui", LocaleResources.Strings["StrOnlyFr"]);
        }
    }
}

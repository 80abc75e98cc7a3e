// Stands in for HttpClientExtras' OAuthProtectedResourceMessageHandler (an outside library, not
// served here): a small working replacement. Before each request it asks the caller for its
// protected-resource parameters and sends them in an "Authorization: OAuth name="value", ..."
// header (RFC 5849 section 3.5.1). Values are sent as the caller gives them (the caller encodes
// them with OAuthTools.UrlEncodeStrict); no signature is made, as the caller gives no keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace HttpClientExtras
{
    public class OAuthProtectedResourceMessageHandler : DelegatingHandler
    {
        private readonly Action<Dictionary<string, string>> customParamsAction;

        public OAuthProtectedResourceMessageHandler(Action<Dictionary<string, string>> customParamsAction)
            : base(new HttpClientHandler())
        {
            this.customParamsAction = customParamsAction;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var oauthParams = new Dictionary<string, string>();
            customParamsAction(oauthParams);
            request.Headers.Authorization = new AuthenticationHeaderValue("OAuth",
                String.Join(", ", oauthParams.Select(p => p.Key + "=\"" + p.Value + "\"")));
            return base.SendAsync(request, cancellationToken);
        }
    }
}

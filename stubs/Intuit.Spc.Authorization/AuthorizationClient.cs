// Stands in for the sign-in service's client library (AuthorizationClient and its states and
// events), which is not available here. Plain stand-in: there is no sign-in or activation service
// behind it, and it never signs anybody in by itself.
// - A new client is NotAuthorized (never Activating), so the login page is loaded at once;
//   Activate has nothing to wait for and reports completion straight away.
// - CreateWebSignInRequest adds the OAuth 2.0 authorization request parameters (RFC 6749 4.1.1) to
//   the sign-in page address.
// - SignInWithWebAuthorizationResponseAsync reads the redirect the page ends on (RFC 6749 4.1.2):
//   an "error" fails the sign-in; a "code" is kept as the client's credential (no token exchange
//   is made) and the client becomes Authorized. Either way SignInCompleted is raised.
// - CheckAuthorization gives "Authorization: Bearer <credential>" once Authorized, else null.
// - Username stays null: only the sign-in service could tell it.
// The state is held per client, so a caller that wants one sign-in shared has to share the client.
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Web;

namespace Intuit.Spc.Authorization
{
    public enum AuthorizationState
    {
        NotAuthorized,
        Activating,
        Authorized
    }

    public class ActivationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ActivationCompletedEventArgs(Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
        }
    }

    public class SignInCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SignInCompletedEventArgs(Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
        }
    }

    public class AuthorizationClient
    {
        private string credential;

        public event EventHandler<ActivationCompletedEventArgs> ActivationCompleted;

        public event EventHandler<SignInCompletedEventArgs> SignInCompleted;

        public AuthorizationState AuthorizationState { get; private set; }

        public string Username { get; private set; }

        public void Activate()
        {
            ActivationCompleted?.Invoke(this, new ActivationCompletedEventArgs(null, false, null));
        }

        public Uri CreateWebSignInRequest(Uri signInPage, Uri redirectUri, string scope, string state)
        {
            var query = HttpUtility.ParseQueryString(signInPage.Query);
            query["response_type"] = "code";
            query["redirect_uri"] = redirectUri.AbsoluteUri;
            if (scope != null)
            {
                query["scope"] = scope;
            }
            if (state != null)
            {
                query["state"] = state;
            }
            return new UriBuilder(signInPage) { Query = query.ToString() }.Uri;
        }

        public Task SignInWithWebAuthorizationResponseAsync(Uri authorizationResponse)
        {
            return Task.Run(() =>
            {
                var query = HttpUtility.ParseQueryString(authorizationResponse.Query);
                Exception error = null;
                if (query["error"] != null)
                {
                    error = new InvalidOperationException("Sign-in failed: " + (query["error_description"] ?? query["error"]));
                }
                else if (String.IsNullOrEmpty(query["code"]))
                {
                    error = new InvalidOperationException("The sign-in response carries no authorization code.");
                }
                else
                {
                    credential = query["code"];
                    AuthorizationState = AuthorizationState.Authorized;
                }
                SignInCompleted?.Invoke(this, new SignInCompletedEventArgs(error, false, null));
            });
        }

        public bool CheckAuthorization(out WebHeaderCollection headers)
        {
            headers = null;
            if (AuthorizationState == AuthorizationState.Authorized)
            {
                headers = new WebHeaderCollection();
                headers.Add(HttpRequestHeader.Authorization, "Bearer " + credential);
            }
            return headers != null;
        }
    }
}

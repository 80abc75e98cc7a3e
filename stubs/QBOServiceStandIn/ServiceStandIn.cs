// Stands in for the online service's REST API (the company list and hydrate calls QBORestClient
// makes), which can't be reached here: a small local HTTP server for tests and runs. Point the
// client at it with the QboV3Host app setting (QBOWebEnv.QBOV3HostSetting) set to BaseAddress.
// - Every call must carry "Authorization: Bearer <access token>" with the token it was made
//   with; otherwise it answers 401 with
//   WWW-Authenticate: OAuth realm="<BaseAddress>", oauth_problem="xoauth_invalid_credentials".
// - GET rest/companies/v2 answers the user's companies as JSON:
//   {"authId": "...", "companies": [{"realmId", "companyName", "baseUri", "status"}, ...]};
//   each company's base address is this server.
// - GET v1/company/<realm>/auth/hydrate opens a session for one of those companies: it sets a
//   new session cookie and redirects to app<gotopage> (404 for a realm not in the list).
// - GET app/homepage answers 200 with the QBO-Version header to a known session cookie, 401
//   otherwise.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;

namespace QBOServiceStandIn
{
    public class ServiceStandIn : IDisposable
    {
        private const string SessionCookie = "session_id";

        private readonly HttpListener listener = new HttpListener();
        private readonly string accessToken;
        private readonly string authId;
        private readonly string version;
        private readonly List<Dictionary<string, string>> companies = new List<Dictionary<string, string>>();
        private readonly HashSet<string> sessions = new HashSet<string>();

        public ServiceStandIn(string accessToken, string authId, string version)
        {
            this.accessToken = accessToken;
            this.authId = authId;
            this.version = version;

            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public string BaseAddress { get; private set; }

        public void AddCompany(string realmId, string companyName, string status)
        {
            lock (companies)
            {
                companies.Add(new Dictionary<string, string>
                {
                    { "realmId", realmId },
                    { "companyName", companyName },
                    { "baseUri", BaseAddress },
                    { "status", status }
                });
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // closed
            }

            lock (companies)
            {
                Answer(context.Request, context.Response);
            }
            context.Response.Close();
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/app/homepage")
            {
                Cookie session = request.Cookies[SessionCookie];
                if (session == null || !sessions.Contains(session.Value))
                {
                    response.StatusCode = 401;
                    return;
                }
                response.AddHeader("QBO-Version", version);
                Write(response, "text/html", "<html></html>");
                return;
            }

            if (request.Headers["Authorization"] != "Bearer " + accessToken)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "OAuth realm=\"" + BaseAddress + "\", oauth_problem=\"xoauth_invalid_credentials\"");
                return;
            }

            string[] parts = path.Trim('/').Split('/');
            if (path == "/rest/companies/v2")
            {
                var reply = new Dictionary<string, object> { { "authId", authId }, { "companies", companies } };
                Write(response, "application/json", new JavaScriptSerializer().Serialize(reply));
            }
            else if (parts.Length == 5 && parts[0] == "v1" && parts[1] == "company" && parts[3] == "auth" && parts[4] == "hydrate"
                && companies.Exists(company => company["realmId"] == parts[2]))
            {
                string session = Guid.NewGuid().ToString("N");
                sessions.Add(session);
                response.AppendCookie(new Cookie(SessionCookie, session, "/"));
                response.Redirect(BaseAddress + "app" + request.QueryString["gotopage"]);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

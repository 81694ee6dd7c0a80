// Stand-in for the Cider Expert web service, written from this project's calls: an HTTP listener that serves
// UITest.Utilities' TestHttpClient (the project's own in-memory fake of the service). Each request goes to the ICEHttpClient
// member that the data layer's CEHttpClient used to send it; failures go back as the HTTP statuses CEReturnUtils reads.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using UITest.Utilities.Infrastructure;

namespace CiderExpert.Server
{
    public sealed class ServiceStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly SemaphoreSlim _serviceLock = new SemaphoreSlim(1);
        private readonly Action<string> _log;

        // The fake answering the requests; a new one may take its place (a fresh service state on the same URL)
        public TestHttpClient Service { get; set; } = new TestHttpClient();

        // The requests whose URL it names get no answer, as over a dropped network (null: every request is answered)
        public Func<string, bool> Unreachable { get; set; }

        public string Url { get; }

        private ServiceStandIn(string urlPrefix, Action<string> log)
        {
            Url = urlPrefix.EndsWith("/") ? urlPrefix : urlPrefix + "/";
            _log = log;
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// Starts serving a new TestHttpClient on urlPrefix (e.g. "http://127.0.0.1:5080/"). The client's URLs are
        /// built from NetworkConstants.UrlBase (setting CIDEREXPERT_API), so that must name the same address.
        /// Dispose to stop.
        /// </summary>
        public static ServiceStandIn Start(string urlPrefix, Action<string> log = null)
        {
            var standIn = new ServiceStandIn(urlPrefix, log);
            standIn._listener.Start();
            Task.Run(standIn.ListenAsync);
            return standIn;
        }

        /// <summary>A URL prefix on a free loopback port, e.g. "http://127.0.0.1:41234/".</summary>
        public static string FreeLoopbackUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => RespondAsync(context));
            }
        }

        private async Task RespondAsync(HttpListenerContext context)
        {
            var request = context.Request;
            // the URL as the client wrote it: TestHttpClient compares it with the NetworkConstants URLs
            string url = request.Url.GetLeftPart(UriPartial.Authority) + request.RawUrl;
            if (Unreachable != null && Unreachable(url))
            {
                context.Response.Abort();
                return;
            }
            int status;
            string body;
            await _serviceLock.WaitAsync().ConfigureAwait(false);
            try
            {
                (status, body) = await CallServiceAsync(request, url).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                (status, body) = (StatusFor(ex), ex.GetType().Name + ": " + ex.Message);
            }
            finally
            {
                _serviceLock.Release();
            }
            _log?.Invoke(request.HttpMethod + " " + url + " -> " + status);

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                context.Response.StatusCode = status;
                if (status == 302)
                    context.Response.RedirectLocation = body;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private async Task<(int, string)> CallServiceAsync(HttpListenerRequest request, string url)
        {
            ICEHttpClient service = Service;
            string[] authorization = (request.Headers["Authorization"] ?? "").Split(' ', 2);
            string token = authorization[0] == "Bearer" && authorization.Length == 2 ? authorization[1] : null;
            byte[] content;
            using (var buffer = new MemoryStream())
            {
                await request.InputStream.CopyToAsync(buffer).ConfigureAwait(false);
                content = buffer.ToArray();
            }
            string contentType = request.ContentType ?? "";

            switch (request.HttpMethod)
            {
                case "GET":
                    if (url.StartsWith(NetworkConstants.externalLoginUrlBase))
                        return (302, ExternalSignInRedirect(url));
                    // GetStreamAsync sends the same GET as GetAsync: the fake answers it where GetAsync has no branch
                    var got = await service.GetAsync(url, token).ConfigureAwait(false);
                    if (!got.Succeeded && got.Ex is NotImplementedException)
                        got = await service.GetStreamAsync(url, token).ConfigureAwait(false);
                    return Reply(got);
                case "DELETE":
                    return Reply(await service.DeleteAsync(url, token).ConfigureAwait(false));
                case "POST":
                    if (contentType.StartsWith("application/x-www-form-urlencoded"))
                    {
                        string clientId = authorization[0] == "Basic" && authorization.Length == 2 ? authorization[1] : null;
                        return Reply(await service.PostForLoginAsync(url, new StringContent(Encoding.UTF8.GetString(content)), clientId).ConfigureAwait(false));
                    }
                    if (contentType.StartsWith("image/jpeg"))
                        return (200, await service.UploadImageUser(url, content, token).ConfigureAwait(false));
                    if (content.Length == 0)
                        return Reply(await service.PostAsync(url, token).ConfigureAwait(false));
                    return (200, await service.PostJsonAsync(url, Json(content), token).ConfigureAwait(false));
                case "PUT":
                    if (content.Length == 0)
                        return Reply(await service.PutAsync(url, token).ConfigureAwait(false));
                    if (token == null)
                        return Reply(await service.PutJsonUnauthenticatedAsync(url, Json(content)).ConfigureAwait(false));
                    return (200, await service.PutJsonAsync(url, Json(content), token).ConfigureAwait(false));
                default:
                    return (405, "");
            }
        }

        // The external sign-in (e.g. Facebook) signs the provider's user in at once: it sends the browser back to the
        // service with an access token, as LoginWithExternalServicePage expects. The fake's token is the user name.
        private static string ExternalSignInRedirect(string url)
        {
            string provider = Uri.UnescapeDataString(url.Substring(NetworkConstants.externalLoginUrlBase.Length).Split('&')[0]);
            string userName = provider.ToLowerInvariant() + "user";
            return NetworkConstants.UrlBase + "api/v1/externallogin/done#access_token=" + Uri.EscapeDataString(userName) + "&token_type=bearer";
        }

        private static StringContent Json(byte[] content)
        {
            return new StringContent(Encoding.UTF8.GetString(content), Encoding.UTF8, "application/json");
        }

        private static (int, string) Reply(CEStatus<string> result)
        {
            if (result.Succeeded)
            {
                if (result.StreamResult != null)
                    return (200, new StreamReader(result.StreamResult).ReadToEnd());
                return (200, result.Result);
            }
            if (result.Ex != null && (result.Ex is NotImplementedException || result.ErrorCode == default(CEReturnCode)))
                return (StatusFor(result.Ex), result.ErrorMessage ?? result.Ex.Message);
            return (StatusFor(result.ErrorCode), result.ErrorMessage);
        }

        // The inverse of CEReturnUtils: the status that each failure of the fake becomes.
        private static int StatusFor(Exception ex)
        {
            if (ex is NotImplementedException)
                return (int)HttpStatusCode.NotImplemented;
            if (ex is HttpRequestException httpEx)
            {
                // the fake throws e.g. HttpRequestException("401") as Xamarin's client did
                if (httpEx.StatusCode.HasValue)
                    return (int)httpEx.StatusCode.Value;
                if (ex.Message.Length >= 3 && int.TryParse(ex.Message.Substring(0, 3), out int code) && code >= 400 && code < 600)
                    return code;
            }
            return StatusFor(CEReturnUtils.ExceptionToReturnCode(ex));
        }

        private static int StatusFor(CEReturnCode code)
        {
            switch (code)
            {
                case CEReturnCode.Conflict:
                    return (int)HttpStatusCode.Conflict;
                case CEReturnCode.BadServerRequest:
                    return (int)HttpStatusCode.BadRequest;
                case CEReturnCode.Unauthorized:
                    return (int)HttpStatusCode.Unauthorized;
                case CEReturnCode.Gone:
                    return (int)HttpStatusCode.Gone;
                case CEReturnCode.UserDoesntExist:
                case CEReturnCode.DataNotFound:
                    return (int)HttpStatusCode.NotFound;
                case CEReturnCode.NetworkTimeout:
                    return (int)HttpStatusCode.BadGateway;
                default:
                    return (int)HttpStatusCode.InternalServerError;
            }
        }
    }
}

/*
 * Wraps HttpClient for the data layer's REST calls: each public method picks a client, sends one
 * kind of request, and reports the outcome either as a CEStatus or by throwing. Authenticated
 * calls reuse static per-token clients, built lazily by GetClient or GetClientForImages and shared
 * by every instance. Login and the unauthenticated PUT build a throwaway client instead. Most
 * calls go through DoRequestWithRetriesAsync, which makes at most two attempts when the failure
 * counts as a network timeout. After most calls, UpdateNetworkingInfo zeroes or restores the
 * helper's DnsRefreshTimeout, so timeouts and recoveries reach INetworkingHelper.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using CalleVo.DataAccessLayer.Interfaces;
using System.Threading;
using System.Net.NetworkInformation;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class CEHttpClient : ICEHttpClient
    {
        /// <summary>
        /// Dictionary key for the client without an Authorization header, since a
        /// ConcurrentDictionary cannot take a null key.
        /// </summary>
        private static readonly String _keyValueIfTokenIsNull = "   ";
        /// <summary>
        /// Static caches of clients keyed by bearer token, shared across all instances. Entries are
        /// added and never removed by this class. Images get their own map, so an image client and
        /// a JSON client for the same token are separate objects.
        /// </summary>
        private static ConcurrentDictionary<string, HttpClient> _clientDictionary = new ConcurrentDictionary<string, HttpClient>();
        private static ConcurrentDictionary<string, HttpClient> _clientForImagesDictionary = new ConcurrentDictionary<string, HttpClient>();

        /// <summary>
        /// Each semaphore allows one holder at a time, so two callers missing the cache at once do
        /// not both build and store a client for the same token.
        /// </summary>
        private static SemaphoreSlim _lockForClientDictionary = new SemaphoreSlim(1);
        private static SemaphoreSlim _lockForClientForImagesDictionary = new SemaphoreSlim(1);

        /// <summary>
        /// Total attempts allowed, not extra retries: with 2, a timed-out request is sent once more
        /// and then given up.
        /// </summary>
        private const int _maxRetryOfNetworkTimeout = 2;
        private INetworkingHelper _networkingHelper;

        /// <summary>
        /// The helper's timeout value captured at construction, used to restore it after a success
        /// that follows a timeout.
        /// </summary>
        private int _defaultDnsRefreshTimeout;

        public CEHttpClient(INetworkingHelper networkingHelper)
        {
            _networkingHelper = networkingHelper;
            _defaultDnsRefreshTimeout = _networkingHelper.DnsRefreshTimeout;
        }

        /// <summary>
        /// Uses double-checked lookup: a lock-free TryGetValue serves the common case, and the
        /// second check inside the semaphore catches a client stored by another caller while this
        /// one waited. A null token maps to the shared key and gets no Authorization header.
        /// Headers are set only when the client is built, so they hold for its whole cached life.
        /// </summary>
        private async Task<HttpClient> GetClient(string token = null)
        {
            bool hasTokenValue = true;
            if(token == null)
            {
                token = _keyValueIfTokenIsNull;
                hasTokenValue = false;
            }
            HttpClient client;
            if (!_clientDictionary.TryGetValue(token, out client))
            {
                await _lockForClientDictionary.WaitAsync().ConfigureAwait(false);
                try
                {
                    if(!_clientDictionary.TryGetValue(token, out client))
                    {                        
                        client = new HttpClient();
                        if (hasTokenValue)
                        {
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        }
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        _clientDictionary[token] = client;
                    }
                }
                finally
                {
                    _lockForClientDictionary.Release();
                }
            }
            return client;
        }

        /// <summary>
        /// Same scheme as GetClient, but with no null substitution. The token must be non-null,
        /// since ConcurrentDictionary throws ArgumentNullException for a null key, and every client
        /// built here carries a bearer header.
        /// </summary>
        private async Task<HttpClient> GetClientForImages(string token)
        {
            HttpClient client;
            if (!_clientForImagesDictionary.TryGetValue(token, out client))
            {
                await _lockForClientForImagesDictionary.WaitAsync().ConfigureAwait(false);
                try
                {
                    if(!_clientForImagesDictionary.TryGetValue(token, out client))
                    {
                        client = new HttpClient();
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        _clientForImagesDictionary[token] = client;
                    }
                }
                finally
                {
                    _lockForClientForImagesDictionary.Release();
                }
            }
            return client;
        }

        /// <summary>
        /// Shares network health through the helper's DnsRefreshTimeout. A NetworkTimeout failure
        /// sets it to 0, and the next success puts back the value captured in the constructor. Say
        /// the default is 60: a timeout sets 0, then a success restores 60. Other failures, and
        /// successes while the value is nonzero, change nothing.
        /// </summary>
        private void UpdateNetworkingInfo(bool success, CEReturnCode errorCode)
        {
            if (success && _networkingHelper.DnsRefreshTimeout == 0)
               _networkingHelper.DnsRefreshTimeout = _defaultDnsRefreshTimeout;
            if (!success && errorCode == CEReturnCode.NetworkTimeout)
                _networkingHelper.DnsRefreshTimeout = 0;
        }

        /// <summary>
        /// Static and volatile, so the last length written by any instance or thread is visible.
        /// Each sender whose body has a computable length stores it here before sending.
        /// </summary>
        public static volatile int DummyLength = 0;

        /// <summary>
        /// Forces the JSON content type, then turns a failed status into an exception. Every failed
        /// result from DoRequestWithRetriesAsync carries the exception that ended it, so the caller
        /// sees the HTTP or network error itself.
        /// </summary>
        public async Task<string> PostJsonAsync(string url, StringContent jsonContent, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            if (jsonContent.Headers.ContentLength.HasValue)
                DummyLength = (int)jsonContent.Headers.ContentLength.Value;

            var result = await DoRequestWithRetriesAsync(client, c => c.PostAsync(url, jsonContent));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            if (!result.Succeeded)
                throw result.Ex;
            return result.Result;
        }

        /// <summary>
        /// Sends a POST with no body and returns the status object rather than throwing.
        /// </summary>
        public async Task<CEStatus<string>> PostAsync(string url, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            var result = await DoRequestWithRetriesAsync(client, c => c.PostAsync(url, null));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        public async Task<CEStatus<string>> PutAsync(string url, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            var result = await DoRequestWithRetriesAsync(client, c => c.PutAsync(url, null));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        /// <summary>
        /// Unlike PostJsonAsync, this leaves the content type as the caller's StringContent has it.
        /// On failure it throws the stored exception.
        /// </summary>
        public async Task<string> PutJsonAsync(string url, StringContent jsonContent, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            if (jsonContent.Headers.ContentLength.HasValue)
                DummyLength = (int)jsonContent.Headers.ContentLength.Value;

            var result = await DoRequestWithRetriesAsync(client, c => c.PutAsync(url, jsonContent));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            if (!result.Succeeded)
                throw result.Ex;
            return result.Result;
        }

        /// <summary>
        /// Makes its own retry loop on a client that is disposed after the call, and maps errors
        /// through ExceptionToReturnCode. A non-timeout error breaks out and returns the status. A
        /// second NetworkTimeout rethrows the exception, so here the caller gets an exception
        /// rather than a status. For example, timeout then timeout means a throw after two
        /// attempts, and timeout then 404 means a DataNotFound status after two.
        /// </summary>
        public async Task<CEStatus<string>> PutJsonUnauthenticatedAsync(string url, StringContent jsonContent)
        {            
            CEStatus<string> result = new CEStatus<string>();
            using (HttpClient client = new HttpClient())
            {
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                if (jsonContent.Headers.ContentLength.HasValue)
                    DummyLength = (int)jsonContent.Headers.ContentLength.Value;

                bool success = false;
                int retryCounts = 0;
                while (!success)
                {
                    try
                    {
                        var putResponse = await client.PutAsync(url, jsonContent).ConfigureAwait(false);
                        putResponse.EnsureSuccessStatusCode();
                        result.Result = await putResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                        result.Succeeded = true;
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                        result.ErrorMessage = ex.Message;
                        result.Ex = ex;
                        // Reports the failure at once, so the helper's timeout is zeroed even when
                        // the rethrow below skips the update after the loop.
                        UpdateNetworkingInfo(success, result.ErrorCode);
                        if (result.ErrorCode == CEReturnCode.NetworkTimeout)
                        {
                            retryCounts++;
                            if (retryCounts == _maxRetryOfNetworkTimeout)
                                throw;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
                return result;
            }
         }

        public async Task<CEStatus<string>> DeleteAsync(string url, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            var result = await DoRequestWithRetriesAsync(client, c => c.DeleteAsync(url));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        public async Task<CEStatus<string>> GetAsync(string url, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            var result = await DoRequestWithRetriesAsync(client, c => c.GetAsync(url));
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        /// <summary>
        /// Loops until done. A 2xx response stores the body and sets Succeeded. A non-2xx response
        /// is mapped by HttpResponseToReturnCode: 502, 408 or 504 gets one more attempt, and any
        /// other status goes through EnsureSuccessStatusCode so that its HttpRequestException lands
        /// in the catch with the code already set. A thrown error with no status, or a
        /// cancellation, counts as NetworkTimeout and also gets one more attempt. Trace: 504, then
        /// 504 gives two sends, NetworkTimeout, and Ex holding the exception from the second send.
        /// Any other exception ends the loop with ErrorCode left unchanged.
        /// </summary>
        private async Task<CEStatus<string>> DoRequestWithRetriesAsync(HttpClient client, Func<HttpClient, Task<HttpResponseMessage>> requestFunc)
        {
            bool done = false;
            int retryCount = 0;
            var result = new CEStatus<string>() { Succeeded = false };
            while (!done)
            {
                // Set before each attempt, so only the timeout branches below can ask for another
                // pass.
                done = true;
                try
                {
                    var response = await requestFunc(client).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        result.ErrorCode = CEReturnCode.Ok;
                        result.Result = await response.Content.ReadAsStringAsync();
                        result.Succeeded = true;
                    }
                    else
                    {
                        result.ErrorCode = CEReturnUtils.HttpResponseToReturnCode(response);
                        if (result.ErrorCode == CEReturnCode.NetworkTimeout)
                        {
                            retryCount++;
                            if (retryCount >= _maxRetryOfNetworkTimeout)
                                response.EnsureSuccessStatusCode();
                            else
                                done = false;
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
                catch(HttpRequestException hrex)
                {
                    result.ErrorMessage = hrex.Message;
                    result.Ex = hrex;
                    if (hrex.StatusCode == null) // no answer; an answer's status is already mapped
                    {
                        result.ErrorCode = CEReturnCode.NetworkTimeout;
                        done = ++retryCount >= _maxRetryOfNetworkTimeout;
                    }
                }
                catch(TaskCanceledException tcex)
                {
                    result.ErrorMessage = tcex.Message;
                    result.Ex = tcex;
                    result.ErrorCode = CEReturnCode.NetworkTimeout;
                    done = ++retryCount >= _maxRetryOfNetworkTimeout;
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = ex.Message;
                    result.Ex = ex;
                }
            }
            return result;
        }

        /// <summary>
        /// Has the same two-attempt rule as DoRequestWithRetriesAsync, but classifies errors with
        /// ExceptionToReturnCode and stores the body as a Stream in StreamResult, leaving Result at
        /// its default.
        /// </summary>
        public async Task<CEStatus<string>> GetStreamAsync(string url, string token)
        {
            CEStatus<string> result = new CEStatus<string>() { Succeeded = false };
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            bool done = false;
            int retryCounts = 0;

            while (!done)
            {
                done = true;
                try
                {
                    var response = await client.GetAsync(url).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                    result.Succeeded = true;
                    result.StreamResult = await response.Content.ReadAsStreamAsync();
                }
                catch (Exception ex)
                {
                    result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                    result.ErrorMessage = ex.Message;
                    result.Ex = ex;
                    if (result.ErrorCode == CEReturnCode.NetworkTimeout)
                    {
                        retryCounts++;
                        if (retryCounts < _maxRetryOfNetworkTimeout)
                            done = false;
                    }
                }
            }

            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        /// <summary>
        /// A single attempt with no retry. The body comes back as raw bytes in Result, and any
        /// failure is recorded in the status rather than thrown.
        /// </summary>
        public async Task<CEStatus<byte[]>> GetImage(string urlImage, string token)
        {
            var result = new CEStatus<byte[]>() { Succeeded = false };

            HttpClient client = await GetClientForImages(token).ConfigureAwait(false);
            try
            {
                var response = await client.GetAsync(urlImage).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                result.Result = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                result.Succeeded = true;
            }
            catch (Exception ex)
            {
                result.Succeeded = false;
                result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
            }
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }

        /// <summary>
        /// Sends the target address as a single escaped query parameter, so characters such as
        /// '&amp;' or '?' in it stay inside that parameter. The body is returned as read: the
        /// status code is not consulted, and there is no retry and no networking update.
        /// </summary>
        public async Task<string> GetQRCode(string urlBase, string urlQRCode, string token)
        {
            HttpClient client = await GetClient(token).ConfigureAwait(false);

            var response = await client.GetAsync(urlBase + "?url=" + Uri.EscapeDataString(urlQRCode)).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the raw bytes as image/jpeg with the image client for the token. A non-2xx status
        /// throws from EnsureSuccessStatusCode, and there is no retry and no networking update.
        /// </summary>
        public async Task<string> UploadImageUser(string urlUploadImage, byte[] newImage, string token)
        {
            HttpClient client = await GetClientForImages(token).ConfigureAwait(false);

            ByteArrayContent Content = new ByteArrayContent(newImage);
            Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            if (Content.Headers.ContentLength.HasValue)
                DummyLength = (int)Content.Headers.ContentLength.Value;

            var postResponse = await client.PostAsync(urlUploadImage, Content).ConfigureAwait(false);
            postResponse.EnsureSuccessStatusCode();
            return await postResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a client just for this call and puts clientId after "Basic" exactly as passed, so
        /// any encoding must already be done. It sets a form-urlencoded content type on the body
        /// whatever the parameter's name suggests. This method gets the same retries and status
        /// handling as the cached-client calls.
        /// </summary>
        public async Task<CEStatus<string>> PostForLoginAsync(string url, StringContent jsonContent, string clientId)
        {
            using HttpClient client = new HttpClient();
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            if (jsonContent.Headers.ContentLength.HasValue)
                DummyLength = (int)jsonContent.Headers.ContentLength.Value;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", clientId);

            var result = await DoRequestWithRetriesAsync(client, c => c.PostAsync(url, jsonContent)).ConfigureAwait(false);
            UpdateNetworkingInfo(result.Succeeded, result.ErrorCode);
            return result;
        }
    }
}

/*
 * Wraps the app's HTTP client with login, token handling, error reporting and request tracing. A
 * login posts the credentials to the OAuth token endpoint, parses the returned token and then
 * validates it against the current-user endpoint. On success the user info and the access token
 * are kept in this object, and the later authenticated get, post, put, delete, image and QR calls
 * send that cached token. UpdateTokenVerificationModel refreshes profile and notifications and so
 * needs a prior successful validation. Most failures come back inside CEStatus or LoginResult
 * values and are forwarded to AnalyticsCoordinator, with network timeouts and expected auth
 * rejections filtered out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using CalleVo.DataAccessLayer.Interfaces;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel.Notifications;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.DataAccessLayer.Internal
{
    public class WebServiceWrapper : ILoginManager
    {
        private ICEHttpClient _httpclient;
        private AnalyticsCoordinator _telemetry;
        /// <summary>
        /// Null until ValidateUserWithAccessToken succeeds; after that it is passed with each
        /// authenticated request, and before that those requests pass null.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// Exceptions that CEReturnUtils maps to NetworkTimeout are dropped here, so timeouts do
        /// not reach telemetry; severity defaults to Error.
        /// </summary>
        public void ReportException(string name, Exception ex, string key = null, string value = null, ErrorSeverity? severity = null)
        {
            if (CEReturnUtils.ExceptionToReturnCode(ex) == CEReturnCode.NetworkTimeout)  {
                return;
            }

            _telemetry.ReportException(name, ex, severity ?? ErrorSeverity.Error, key, value);
        }

        /// <summary>
        /// Unlike the overload above, this one does not filter timeouts, and the coordinator drops
        /// the report if another dictionary report is in progress.
        /// </summary>
        public void ReportException(string name, Exception ex, Dictionary<string, string> dictionary, ErrorSeverity? severity = null)
        {
            _telemetry.ReportException(name, ex, severity ?? ErrorSeverity.Error, dictionary);
        }

        /// <summary>
        /// Both properties read through TokenVerificationInfo, which stays null until a token
        /// validates, so reading them earlier throws a NullReferenceException.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                return TokenVerificationInfo.UserInfo;
            }
        }

        public UserNotificationsModel Notifications {
            get
            {
                return TokenVerificationInfo.Notifications;
            }
        }

        public TokenVerificationInfoModel TokenVerificationInfo { get; set; }

        /// <summary>
        /// Copied from the server's verification response whenever it parses, even if that response
        /// is then rejected for lacking user info.
        /// </summary>
        public bool UseAnalyticsForCrashes { get; private set; }

        public WebServiceWrapper(ICEHttpClient httpClient, AnalyticsCoordinator telemetry)
        {
            _httpclient = httpClient;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Two-step login: LoginUser gets a token, then ValidateUserWithAccessToken checks it and
        /// stores the user. Succeeded becomes true only when both steps pass, and the failure paths
        /// put a user-facing message in Result.error.
        /// </summary>
        public async Task<CEStatus<TokenModel>> ValidateUser(LoginInfoModel loginModel)
        {
            var response = await LoginUser(loginModel.Username, loginModel.Password).ConfigureAwait(false);
            // Credential or network failures carry the message that LoginUser chose.
            if (!response.Succeeded)
            {
                return new CEStatus<TokenModel>()
                {
                    Succeeded = false,
                    Result = new TokenModel()
                    {
                        error = response.ErrorMessage
                    }
                };
            }

            TokenModel deserializeResponse = null;
            var result = new CEStatus<TokenModel>()
            {
                Succeeded = false
            };
            // A parse failure is reported with the raw response attached and leaves
            // deserializeResponse null, so the validation step below is skipped.
            try {
                deserializeResponse = JsonConvert.DeserializeObject<TokenModel>(response.Result);
                result.Result = deserializeResponse;
            }
            catch (Exception ex) {
                result.Result = new TokenModel() {
                    error = "We ran into a problem logging you in; please try again, or let us know if it persists."
                };
                _telemetry.ReportException("DeserializeTokenModelFailure", ex, ErrorSeverity.Error, "TokenModel", response.Result);
            }

            // If the body parsed but had no access_token, the result stays unsuccessful with the
            // parsed model as Result, so any error field the server sent is returned as is.
            if (deserializeResponse?.access_token != null)
            {

                var loginSuccess = await ValidateUserWithAccessToken(deserializeResponse.access_token, loginModel.Username).ConfigureAwait(false);
                if (loginSuccess == LoginResult.Success)
                    result.Succeeded = true;
                else
                {
                    if (result.Result == null)
                        result.Result = new TokenModel();
                    result.Result.error = "We ran into a problem logging you in; please try again, or let us know if it persists.";
                }
            }
            return result;
        }

        /// <summary>
        /// Queries the current-user endpoint with the given token. A successful parse with user
        /// info stores the verification model and makes this token the cached one; a response
        /// without UserInfo is treated as Unauthorized. Unauthorized and unparseable responses give
        /// InvalidToken and are not reported; any other failure gives OtherFailure and is reported
        /// with the username, or "&lt;unknown&gt;" when none is given. Only JsonReaderException is
        /// caught here; other exceptions reach the caller.
        /// </summary>
        public async Task<LoginResult> ValidateUserWithAccessToken(string accessToken, string usernameIfKnown)
        {
            var result = LoginResult.Success;
            Exception savedException;
            try {
                // Trace lines are logged just before and after the request with wall-clock times,
                // so the gap between them shows the request's duration.
                _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetAsyncLoginUserWithUserCred: " + NetworkConstants.urlCurrentUserInfo + " Time: " + DateTime.Now.ToString());
                CEStatus<string> getResponse = await _httpclient.GetAsync(NetworkConstants.urlCurrentUserInfo, accessToken).ConfigureAwait(false);
                _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetAsyncLoginUserWithUserCredEnd: " + NetworkConstants.urlCurrentUserInfo + " Time: " + DateTime.Now.ToString());
                TokenVerificationInfoModel verificationInfo = null;
                if (getResponse.Succeeded)
                {
                    verificationInfo = JsonConvert.DeserializeObject<TokenVerificationInfoModel>(getResponse.Result);
                    UseAnalyticsForCrashes = verificationInfo.UseAnalyticsForCrashes;
                    if (verificationInfo.UserInfo == null)
                    {
                        getResponse.Succeeded = false;
                        getResponse.ErrorCode = CEReturnCode.Unauthorized;
                    }
                }
                if (getResponse.Succeeded)
                {
                    // Merges the public profile into the user object before the model is
                    // published, so CurrentUser already carries it.
                    verificationInfo.UserInfo.SetPublicUser(verificationInfo.PublicProfile);
                    TokenVerificationInfo = verificationInfo;
                    _accessToken = accessToken;
                }
                else if (getResponse.ErrorCode == CEReturnCode.Unauthorized)
                    result = LoginResult.InvalidToken;
                else
                    result = LoginResult.OtherFailure;

                // Kept so that an OtherFailure report below includes the HTTP client's exception.
                savedException = getResponse.Ex;
            }
            catch (JsonReaderException ex)
            {
                //Trying to log in with a bad access token
                result = LoginResult.InvalidToken;
                savedException = ex;
            }

            //logging
            if (result == LoginResult.InvalidToken)
            {
                //don't report invalid token exceptions.
            }
            else if (result == LoginResult.OtherFailure)
                ReportException("ValidateUserWithAccessTokenFailure", savedException, "username", usernameIfKnown ?? "<unknown>");

            return result;
        }

        // Returns Success if the access token is valid. Updates the token verification model.
        public async Task<LoginResult> UpdateTokenVerificationModel()
        {
            // Starts as Success and is downgraded below; as in ValidateUserWithAccessToken, a
            // response missing UserInfo counts as Unauthorized.
            var result = LoginResult.Success;
            CEStatus<string> getResponse = null;
            Exception savedException;
            try {
                _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "UpdateTokenVerificationModel: " + NetworkConstants.urlCurrentUserInfo + " Time: " + DateTime.Now.ToString());
                // Uses the cached token, and the code below reads TokenVerificationInfo and
                // CurrentUser, so a successful validation must have happened first or this throws
                // a NullReferenceException.
                getResponse = await _httpclient.GetAsync(NetworkConstants.urlCurrentUserInfo, _accessToken).ConfigureAwait(false);
                _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "UpdateTokenVerificationModel: " + NetworkConstants.urlCurrentUserInfo + " Time: " + DateTime.Now.ToString());
                TokenVerificationInfoModel verificationInfo = null;
                if (getResponse.Succeeded)
                {
                    verificationInfo = JsonConvert.DeserializeObject<TokenVerificationInfoModel>(getResponse.Result);
                    if (verificationInfo.UserInfo == null)
                    {
                        getResponse.Succeeded = false;
                        getResponse.ErrorCode = CEReturnCode.Unauthorized;
                    }
                }
                if (getResponse.Succeeded)
                {
                    // Only the public profile and notifications are refreshed; the existing
                    // UserInfo object is kept and re-linked to the new profile, and
                    // UseAnalyticsForCrashes is not changed here.
                    TokenVerificationInfo.UserInfo.SetPublicUser(verificationInfo.PublicProfile);
                    TokenVerificationInfo.PublicProfile = verificationInfo.PublicProfile;
                    TokenVerificationInfo.Notifications = verificationInfo.Notifications;
                }
                else if (getResponse.ErrorCode == CEReturnCode.Unauthorized)
                    result = LoginResult.InvalidToken;
                else
                    result = LoginResult.OtherFailure;

                savedException = getResponse.Ex;
            }
            catch (JsonReaderException ex)
            {
                result = LoginResult.InvalidToken;
                savedException = ex;
            }
            // Unlike initial validation, an invalid token here is reported, as a Warning, with the
            // username and the response body cut to 200 characters: a 350-character body sends its
            // first 200, and a missing response sends the text "null".
            if (result == LoginResult.InvalidToken)
            {
                var errDictionary = new Dictionary<string, string>();
                errDictionary.Add("username", CurrentUser.Username);
                if (getResponse != null && getResponse.Result != null)
                {
                    var resVal = getResponse.Result.Length > 200? getResponse.Result.Substring(0, 200): getResponse.Result;
                    errDictionary.Add("Update Token Result", resVal);
                }
                else
                    errDictionary.Add("Update Token Result", "null");

                ReportException("BadTokenResponse", savedException, errDictionary, ErrorSeverity.Warning);
            }
            else if (result == LoginResult.OtherFailure)
                ReportException("UpdateTokenVerificationModelFailure", savedException, "username", CurrentUser.Username);

            return result;
        }

        // Returns Success if the access token is valid. Updates the token verification model.
        public async Task<LoginResult> ValidateUserWithCachedAccessToken(string usernameIfKnown)
        {
            // Reuses the token cached by the last successful validation; with none cached, null is
            // passed.
            return await ValidateUserWithAccessToken(_accessToken, usernameIfKnown).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends an OAuth password-grant form body with the username and password URL-encoded.
        /// Unauthorized gets the bad-credentials message and every other failure gets the network
        /// message; Unauthorized and BadServerRequest are not reported, while all other failures go
        /// through ReportException, which drops timeouts.
        /// </summary>
        private async Task<CEStatus<string>> LoginUser(string username, string password)
        {
            var formContent = new StringContent("grant_type=password&username=" + WebUtility.UrlEncode(username) + "&password=" + WebUtility.UrlEncode(password));
            var postResponse = await _httpclient.PostForLoginAsync(NetworkConstants.urlOauthToken, formContent, "CLIENT_CREDENTIALS_BASE64_PLACEHOLDER");

            if (!postResponse.Succeeded)
            {
                if (postResponse.ErrorCode == CEReturnCode.Unauthorized)
                    postResponse.ErrorMessage = "The username/password you entered isn't valid";
                else
                    postResponse.ErrorMessage = "Could not reach network";

                //Log exception for any responses other than unauthorized or bad request (incl. uncertain with exception == null)
                if (postResponse.ErrorCode != CEReturnCode.Unauthorized && postResponse.ErrorCode != CEReturnCode.BadServerRequest) {
                    ReportException("LoginUserFailure", postResponse.Ex);
                }
            }
            return postResponse;
        }

        /// <summary>
        /// A parse failure becomes an unsuccessful status whose error code is derived from the
        /// exception, while a failed request copies Ex, ErrorMessage and ErrorCode from the
        /// transport result and leaves Succeeded unset.
        /// </summary>
        public async Task<CEStatus<LocationMetadataApiModel>> GetLocationMetadataWithoutOauth()
        {
            var res = new CEStatus<LocationMetadataApiModel>();
            // Passing null as fromInfoString means no refer parameter is added.
            var response = await GetAsync(NetworkConstants.urlLocMetadataWithoutOauth, null);
            if (response.Succeeded) {
                try {
                    res.Result = JsonConvert.DeserializeObject<LocationMetadataApiModel>(response.Result);
                    res.Succeeded = true;
                }
                catch (Exception ex) {
                    res.Result = null;
                    res.Succeeded = false;
                    res.Ex = ex;
                    res.ErrorMessage = ex.Message;
                    res.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                }
            }
            else {
                res.Ex = response.Ex;
                res.ErrorMessage = response.ErrorMessage;
                res.ErrorCode = response.ErrorCode;
            }
            return res;
        }

        /// <summary>
        /// Same shape as the metadata call, but a parsed response counts as success only when its
        /// Code is Success; any other code returns the parsed model with Succeeded false and no
        /// error message, so callers must inspect Result.Code.
        /// </summary>
        public async Task<CEStatus<RegisterApiResponseModel>> CreateUserAccount(RegisterApiModel regModel)
        {
            var res = new CEStatus<RegisterApiResponseModel>();
            var response = await PostNewObject(NetworkConstants.urlCreateAccount, regModel);
            if (response.Succeeded) {
                try {
                    res.Result = JsonConvert.DeserializeObject<RegisterApiResponseModel>(response.Result);
                    res.Succeeded = res.Result.Code == RegisterApiResponseModel.RespKind.Success;
                }
                catch (Exception ex) {
                    res.Result = null;
                    res.Succeeded = false;
                    res.Ex = ex;
                    res.ErrorMessage = ex.Message;
                    res.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                }
            }
            else {
                res.Ex = response.Ex;
                res.ErrorMessage = response.ErrorMessage;
                res.ErrorCode = response.ErrorCode;
            }
            return res;
        }

        /// <summary>
        /// Appends fromInfoString as a refer query parameter, choosing the separator by whether the
        /// URL already has a query: "items?page=2" with "home" becomes
        /// "items?page=2&amp;refer=home", and "items" becomes "items?refer=home". Null or
        /// whitespace-only values add nothing. Trace lines are logged before and after the request.
        /// </summary>
        public async Task<CEStatus<string>> GetAsync(string url, string fromInfoString = null)
        {
            if (!String.IsNullOrWhiteSpace(fromInfoString)) {
                var firstSep = url.Contains("?") ? "&" : "?";
                url = url + firstSep + "refer=" + fromInfoString;
            }

            _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetAsync: " + url + " Time: " + DateTime.Now.ToString());
            var result = await _httpclient.GetAsync(url, _accessToken).ConfigureAwait(false);
            _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetAsyncEnd: " + url + " Time: " + DateTime.Now.ToString());

            return result;
        }

        /// <summary>
        /// Same refer handling and tracing as GetAsync, but through the client's stream request.
        /// </summary>
        public async Task<CEStatus<string>> GetStreamAsync(string url, string fromInfoString = null)
        {
            if (!String.IsNullOrWhiteSpace(fromInfoString)) {
                var firstSep = url.Contains("?") ? "&" : "?";
                url = url + firstSep + "refer=" + fromInfoString;
            }

            _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetStreamAsync: " + url + " Time: " + DateTime.Now.ToString());
            var result = await _httpclient.GetStreamAsync(url, _accessToken).ConfigureAwait(false);
            _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetStreamAsyncEnd: " + url + " Time: " + DateTime.Now.ToString());

            return result;
        }

        public Task<string> GetQRCode(string urlBase, string urlQRCode)
        {
            return _httpclient.GetQRCode(urlBase, urlQRCode, _accessToken);
        }

        /// <summary>
        /// Gets the default image.
        /// </summary>
        /// <returns>The default image.</returns>
        public async Task<CEStatus<byte[]>> GetDefaultImage(string urlImage)
        {
            _telemetry.LogTraceDetail(TraceKind.WebRequestTracker, "GetDefaultImage: " + urlImage);
            return await _httpclient.GetImage(urlImage, _accessToken).ConfigureAwait(false);
        }



        // Returns uploaded url
        public async Task<string> UploadImage(string urlUploadImage, byte[] image)
        {
            return await _httpclient.UploadImageUser(urlUploadImage, image, _accessToken).ConfigureAwait(false);
        }
        
        //Creates new object for the specified api path
        public async Task<CEStatus<string>> PostNewObject<T>(string urlPost, T model, bool reportCrashOnConflict = true)
        {
            var jsonObject = JsonConvert.SerializeObject(model);
            var content = new StringContent(jsonObject, Encoding.UTF8, "application/json");

            var result = new CEStatus<string>();
            try
            {
                // The client returns only the body string, so success here means only that no
                // exception was thrown.
                result.Result = await _httpclient.PostJsonAsync(urlPost, content, _accessToken).ConfigureAwait(false);
                result.Succeeded = true;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                result.Succeeded = false;
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
                if (result.ErrorCode != CEReturnCode.NetworkTimeout && (reportCrashOnConflict || result.ErrorCode!=CEReturnCode.Conflict))
                    ReportException("PostNewObjectFailure: " + model.GetType().ToString(), ex, "JsonObject", jsonObject);
            }
            catch (Exception ex)
            {
                result.Succeeded = false;
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
                ReportException("PostNewObjectFailure: " + model.GetType().ToString(), ex, "JsonObject", jsonObject);
            }

            return result;
        }

        /// <summary>
        /// PUT counterpart of PostNewObject for an EditCiderModel: all three catch blocks fill the
        /// status and report the failure, and only the WebException and HttpRequestException blocks
        /// also set an error code; timeouts are still dropped by ReportException.
        /// </summary>
        public async Task<CEStatus<string>> EditCider(string urlEditCider, EditCiderModel ciderModel)
        {
            var jsonObject = JsonConvert.SerializeObject(ciderModel);
            var content = new StringContent(jsonObject, Encoding.UTF8, "application/json");

            var result = new CEStatus<string>();
            try
            {
                result.Result = await _httpclient.PutJsonAsync(urlEditCider, content, _accessToken).ConfigureAwait(false);
                result.Succeeded = true;
            }
            catch (WebException ex)
            {
                result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                result.Succeeded = false;
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
                ReportException("PutJsonAsyncFailure: " + ciderModel.GetType().ToString(), ex, "JsonObject", jsonObject);
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
                result.Succeeded = false;
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
                ReportException("PutJsonAsyncFailure: " + ciderModel.GetType().ToString(), ex, "JsonObject", jsonObject);
            }
            catch (Exception ex)
            {
                result.Succeeded = false;
                result.ErrorMessage = ex.Message;
                result.Ex = ex;
                ReportException("PutJsonAsyncFailure: " + ciderModel.GetType().ToString(), ex, "JsonObject", jsonObject);
            }
            return result;
        }

        /// <summary>
        /// A null requestName suppresses failure reporting; otherwise the failure's exception is
        /// reported under that name.
        /// </summary>
        public async Task<CEStatus<string>> PostAsync(string url, string requestName)
        {
            var result = await _httpclient.PostAsync(url, _accessToken).ConfigureAwait(false);

            if (!result.Succeeded && requestName != null)
                ReportException(requestName, result.Ex);

            return result;
        }

        /// <summary>
        /// Unlike the CEStatus overloads, this returns the raw response string and lets any
        /// exception from the client reach the caller.
        /// </summary>
        public async Task<string> PostAsync(object content, string urlPost)
        {
            var json = JsonConvert.SerializeObject(content);
            var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");

            return await _httpclient.PostJsonAsync(urlPost, jsonContent, _accessToken).ConfigureAwait(false);
        }

        // Similar to post above.
        public async Task<CEStatus<string>> PutAsync(string url, string requestName)
        {
            // Reporting is skipped when the status already says NetworkTimeout, before
            // ReportException checks the exception itself.
            var result = await _httpclient.PutAsync(url, _accessToken).ConfigureAwait(false);

            if (!result.Succeeded && requestName != null && result.ErrorCode != CEReturnCode.NetworkTimeout)
                ReportException(requestName, result.Ex);

            return result;
        }

        /// <summary>
        /// Raw-string PUT counterpart of the JSON PostAsync; client exceptions reach the caller.
        /// </summary>
        public async Task<string> PutAsync(object content, string url, string requestName)
        {
            var json = JsonConvert.SerializeObject(content);
            var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");

            return await _httpclient.PutJsonAsync(url, jsonContent, _accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sent through the client's unauthenticated PUT, so no token is attached. A DataNotFound
        /// result is remapped to UserDoesntExist so callers can tell an unknown address from other
        /// failures; nothing is reported.
        /// </summary>
        public async Task<CEStatus<string>> RecoverForgottenPasswordAsync(object content, string url, string requestName)
        {
            var json = JsonConvert.SerializeObject(content);
            var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");

            var result = await _httpclient.PutJsonUnauthenticatedAsync(url, jsonContent).ConfigureAwait(false);
            if (result.ErrorCode == CEReturnCode.DataNotFound) // no account has that e-mail address
                result.ErrorCode = CEReturnCode.UserDoesntExist;
            return result;
        }

        /// <summary>
        /// Passes the client's status straight through, with no tracing or reporting.
        /// </summary>
        public async Task<CEStatus<string>> DeleteAsync(string urlDelete)
        {
            return await _httpclient.DeleteAsync(urlDelete, _accessToken);
        }

        /// <summary>
        /// Gets the external login URL for the specified provider.
        /// </summary>
        /// <returns>The external login URL.</returns>
        /// <param name="provider">The provider i.e. Twitter</param>
        public string GetExternalLoginUrl(string provider)
        {
            // Plain concatenation of the base URL and the provider name, with no encoding.
            return NetworkConstants.externalLoginUrlBase + provider;
        }
    }
}

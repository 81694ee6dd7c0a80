/*
 * Maps HTTP failures onto CEReturnCode values: one method takes exceptions, the other takes
 * responses, and both send 502 and other gateway-style failures to NetworkTimeout, which is the
 * only code CEHttpClient retries.
 */
using System;
using System.Net.Http;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public static class CEReturnUtils
    {
        /// <summary>
        /// Checks run in order and later matches overwrite earlier ones, so the result is the last
        /// rule that applies, with Failure when none does.
        /// </summary>
        public static CEReturnCode ExceptionToReturnCode(Exception ex)
        {
            CEReturnCode retVal = CEReturnCode.Failure;
            // Rebuilds the exception with just the numeric status as its message, so the prefix
            // checks below can read it. Example: status 404 becomes the message "404", which maps
            // to DataNotFound. The new exception has no StatusCode, so the recursion stops after
            // one step.
            if (ex is HttpRequestException statusEx && statusEx.StatusCode.HasValue) // .NET names the status in StatusCode, not first in the message
                return ExceptionToReturnCode(new HttpRequestException(((int)statusEx.StatusCode.Value).ToString()));

            if (ex is HttpRequestException && ex.Message.Substring(0, 3) == "409")
                retVal = CEReturnCode.Conflict;

            if (ex is HttpRequestException && ex.Message.Substring(0, 3) == "400")
                retVal = CEReturnCode.BadServerRequest;

            if (ex is HttpRequestException && ex.Message.Substring(0, 3) == "401")
                retVal = CEReturnCode.Unauthorized;

            if (ex is HttpRequestException && ex.Message.Substring(0, 3) == "404")
                retVal = CEReturnCode.DataNotFound;

            if (ex is HttpRequestException && ex.Message.Substring(0, 3) == "410")
                retVal = CEReturnCode.Gone;

            if (ex is HttpRequestException && ex.InnerException != null && ex.InnerException.Message == "Error: NameResolutionFailure")
                retVal = CEReturnCode.NetworkTimeout;
            if (ex is HttpRequestException && ex.Message.StartsWith("502"))
                retVal = CEReturnCode.NetworkTimeout;

            // Cancellation, which includes HttpClient's own timeout, and WebException both count
            // as NetworkTimeout whatever matched above.
            if (ex is System.Threading.Tasks.TaskCanceledException || ex is System.Net.WebException)
                retVal = CEReturnCode.NetworkTimeout;

            return retVal;
        }

        /// <summary>
        /// Starts from Ok or Failure by status class, then sets a specific code for the listed
        /// statuses. 408, 502 and 504 become NetworkTimeout; any other failing status stays
        /// Failure.
        /// </summary>
        public static CEReturnCode HttpResponseToReturnCode(HttpResponseMessage httpResponse)
        {
            CEReturnCode retVal = httpResponse.IsSuccessStatusCode ? CEReturnCode.Ok : CEReturnCode.Failure;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
                retVal = CEReturnCode.Conflict;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.BadRequest)
                retVal = CEReturnCode.BadServerRequest;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                retVal = CEReturnCode.Unauthorized;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                retVal = CEReturnCode.DataNotFound;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Gone)
                retVal = CEReturnCode.Gone;

            if (httpResponse.StatusCode == System.Net.HttpStatusCode.BadGateway ||
               httpResponse.StatusCode == System.Net.HttpStatusCode.RequestTimeout ||
               httpResponse.StatusCode == System.Net.HttpStatusCode.GatewayTimeout)
                retVal = CEReturnCode.NetworkTimeout;

            return retVal;
        }
    }
}

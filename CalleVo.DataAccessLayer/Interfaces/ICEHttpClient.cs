using System.Net.Http;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.DataAccessLayer.Interfaces
{
    // The HTTP calls to the service. A null token means an anonymous call.
    // The *Json* methods and UploadImageUser throw on failure; the others return a failed CEStatus.
    public interface ICEHttpClient
    {
        /// <summary>
        /// This returns the response body and throws on failure, so callers map the exception with
        /// CEReturnUtils.ExceptionToReturnCode.
        /// </summary>
        Task<string> PostJsonAsync(string url, StringContent jsonContent, string token);
        Task<CEStatus<string>> PostAsync(string url, string token);
        Task<CEStatus<string>> PutAsync(string url, string token);
        Task<string> PutJsonAsync(string url, StringContent jsonContent, string token);
        Task<CEStatus<string>> PutJsonUnauthenticatedAsync(string url, StringContent jsonContent);
        Task<CEStatus<string>> DeleteAsync(string url, string token);
        Task<CEStatus<string>> GetAsync(string url, string token);
        Task<CEStatus<string>> GetStreamAsync(string url, string token);
        Task<CEStatus<byte[]>> GetImage(string urlImage, string token);
        Task<string> GetQRCode(string urlBase, string urlQRCode, string token);
        Task<string> UploadImageUser(string urlUploadImage, byte[] newImage, string token);
        /// <summary>
        /// It takes a client id in place of a user token, since there is no token before login.
        /// </summary>
        Task<CEStatus<string>> PostForLoginAsync(string url, StringContent jsonContent, string clientId);
    }
}

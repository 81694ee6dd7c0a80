/*
 * Login contract: validating credentials or an access token, external provider urls, password
 * recovery and account creation, with results as LoginResult or CEStatus values.
 */
using System.Threading.Tasks;

using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    /// <summary>
    /// BadUsernameOrPassword equals InvalidToken and CompleteLogin equals Success, so they cannot
    /// be told apart at run time, ToString may print either name of a pair, and a switch cannot
    /// list both members of a pair.
    /// </summary>
    public enum LoginResult {Success, InvalidToken, OtherFailure, BadUsernameOrPassword = InvalidToken, CompleteLogin = Success}

    public interface ILoginManager
    {
        User CurrentUser { get; }

        string GetExternalLoginUrl(string provider);
        Task<CEStatus<TokenModel>> ValidateUser(LoginInfoModel loginModel);
        Task<LoginResult> ValidateUserWithAccessToken(string accessToken, string usernameIfKnown);
        Task<CEStatus<string>> RecoverForgottenPasswordAsync(object content, string url, string requestName);

        // Region to create account
        Task<CEStatus<LocationMetadataApiModel>> GetLocationMetadataWithoutOauth();

        Task<CEStatus<RegisterApiResponseModel>> CreateUserAccount(RegisterApiModel regModel);
    }
}

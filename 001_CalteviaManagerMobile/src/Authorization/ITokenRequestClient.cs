/*
 * Sends IdentityModel password and refresh token requests asynchronously and returns each reply as
 * a GMTokenResponse.
 */
using System.Threading.Tasks;

using IdentityModel.Client;


namespace Caltevia.Manager.Mobile.Authorization
{
    public interface ITokenRequestClient
    {
        Task<GMTokenResponse> RequestPasswordTokenAsync(PasswordTokenRequest request);

        Task<GMTokenResponse> RequestRefreshTokenAsync(RefreshTokenRequest request);
    }
}

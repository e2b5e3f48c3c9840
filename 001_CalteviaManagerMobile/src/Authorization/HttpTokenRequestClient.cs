/*
 * Sends password and refresh-token requests through IdentityModel's HttpClient extension methods
 * and converts each TokenResponse into a GMTokenResponse. The password request uses a token source
 * that cancels after 45 seconds; the refresh request passes no cancellation token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using Newtonsoft.Json.Linq;

namespace Caltevia.Manager.Mobile.Authorization
{
    public class HttpTokenRequestClient : ITokenRequestClient
    {
        public async Task<GMTokenResponse> RequestPasswordTokenAsync(PasswordTokenRequest request)
        {
            var client = new HttpClient();

            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(45));

            var response = await client.RequestPasswordTokenAsync(request, cancellationTokenSource.Token);

            return CreateGMResponse(response);
        }

        public async Task<GMTokenResponse> RequestRefreshTokenAsync(RefreshTokenRequest request)
        {
            var client = new HttpClient();

            var response = await client.RequestRefreshTokenAsync(request);

            return CreateGMResponse(response);
        }

        private GMTokenResponse CreateGMResponse(TokenResponse response)
        {
            // Starts as Guid.Empty; it stays empty when 'sub' is absent, and TryParse also leaves
            // it empty when the value is not a GUID.
            Guid userId = new Guid();
            if (response.Json != null && response.Json.ContainsKey("sub"))
            {
                Guid.TryParse(response.Json["sub"].Value<string>(), out userId);
            }
            // Defaults to 'en' unless the reply JSON carries a 'sub_language' claim.
            string userLanguage = "en";
            if (response.Json != null && response.Json.ContainsKey("sub_language"))
            {
                userLanguage = response.Json["sub_language"].Value<string>();
            }

            // Tokens, ExpiresIn and IsError are copied from IdentityModel's response as they are.
            return new GMTokenResponse(userId, userLanguage, response.AccessToken, response.IdentityToken, response.Scope, response.IssuedTokenType, response.TokenType, response.RefreshToken, response.ErrorDescription, response.ExpiresIn, response.IsError);
        }
    }
}

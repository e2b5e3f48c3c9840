/*
 * Application-side copy of a token endpoint reply, adding the user id and language that
 * HttpTokenRequestClient extracts from the raw JSON. Every value is fixed at construction, and
 * Authenticator reads only UserId, UserLanguage, AccessToken, RefreshToken, ExpiresIn and IsError.
 */
using System;
using IdentityModel.Client;

namespace Caltevia.Manager.Mobile.Authorization
{
    public class GMTokenResponse
    {
        /// <summary>
        /// All parameters are optional; with defaults the instance has an empty user Guid, zero
        /// ExpiresIn and IsError false, which Authenticator treats as a successful reply.
        /// </summary>
        public GMTokenResponse(Guid userId = default(Guid), string userLanguage = null, string accessToken = null, string identityToken = null,
            string scope = null, string issuedTokenType = null, string tokenType = null, string refreshToken = null, string errorDescription = null,
            int expiresIn = 0, bool isError = false)
        {
            UserId = userId;
            UserLanguage = userLanguage;
            AccessToken = accessToken;
            IdentityToken = identityToken;
            Scope = scope;
            IssuedTokenType = issuedTokenType;
            TokenType = tokenType;
            RefreshToken = refreshToken;
            ErrorDescription = errorDescription;
            ExpiresIn = expiresIn;
            IsError = isError;
        }
        public Guid UserId { get; }
        public string UserLanguage { get; }
        public string AccessToken { get; }
        public string IdentityToken { get; }
        public string Scope { get; }
        public string IssuedTokenType { get; }
        public string TokenType { get; }
        public string RefreshToken { get; }
        public string ErrorDescription { get; }
        public int ExpiresIn { get; }
        public bool IsError { get; }
    }
}

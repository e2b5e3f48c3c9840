/*
 * Immutable snapshot of one login: server address, user, tokens, expiry and language, all fixed at
 * construction. Marked Serializable because Authenticator stores it in the secure cache and reads
 * it back on startup.
 */
using System;

namespace Caltevia.Manager.Mobile.Authorization
{
    [Serializable]
    public class Authentication
    {
        public string AuthenticationServerAddress { get; }

        public string UserName { get; }

        public Guid UserId { get; }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        /// <summary>
        /// UTC DateTime ticks after which Authenticator refreshes the token.
        /// </summary>
        public long ExpiresTimeStamp { get; }

        public string UserLanguage { get; }


        public Authentication(string authenticationServerAddress, string userName, Guid userId, string accessToken, string refreshToken, long expiresTimestamp, string userLanguage)
        {
            AuthenticationServerAddress = authenticationServerAddress;
            UserName = userName;
            UserId = userId;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresTimeStamp = expiresTimestamp;
            UserLanguage = userLanguage;
        }
    }
}

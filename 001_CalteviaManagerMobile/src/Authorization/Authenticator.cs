/*
 * Keeps the signed-in user's Authentication in memory and mirrors every change to the secure cache
 * under the single key from SecureCacheKeys.CreateKeyForAuthToken. Initialize loads that cached
 * value and has to run before IsAuthenticated or RefreshAuthenticationIfRequired are relied on,
 * since both read only the in-memory field. AuthenticateAsync performs an OAuth2 password grant
 * and RefreshAuthenticationAsync a refresh-token grant, both through ITokenRequestClient with the
 * client id and secret from IOAuth2ClientIdentityProvider. Exceptions are turned into
 * AuthenticationResult.Failure rather than thrown, and a failed refresh clears the stored login.
 */
using System;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace Caltevia.Manager.Mobile.Authorization
{
    public class Authenticator: IAuthenticator, IAuthenticationProvider
    {
        private readonly ITokenRequestClient _tokenRequestClient;
        private readonly IOAuth2ClientIdentityProvider _authIdentityProvider;
        private readonly ISecureCache _securityCache;
        /// <summary>
        /// Null means signed out; assigned only by SetCurrentAuthentication,
        /// ClearCurrentAuthentication and the cache load.
        /// </summary>
        private Authentication _currentAuthentication;
        private bool _initialized;



        public Authenticator(ITokenRequestClient tokenRequestClient, IOAuth2ClientIdentityProvider authIdentityProvider, ISecureCache cache)
        {
            _tokenRequestClient = tokenRequestClient;
            _authIdentityProvider = authIdentityProvider;
            _securityCache = cache;
        }

        public async Task Initialize()
        {
            if(_initialized)
            {
                return;
            }

            await PopulateCurrentAuthenticationFromCache();

            // Set only after the cache read completes, so if that read throws, a later Initialize
            // call tries again.
            _initialized = true;
        }


        private async Task SetCurrentAuthentication(Authentication authentication)
        {
            // Memory is updated before the cache write, so the new value is already visible even
            // if the write fails and its exception propagates.
            _currentAuthentication = authentication;

            await CacheAuthentication(_currentAuthentication);
        }

        private Task ClearCurrentAuthentication()
        {
            _currentAuthentication = null;

            return ClearAuthenticationFromCache();
        }

        private Task ClearAuthenticationFromCache()
        {
            string keyForAuthToken = SecureCacheKeys.CreateKeyForAuthToken();

            return _securityCache.InvalidateObjectFromSecureStorage(keyForAuthToken);
        }


        private async Task CacheAuthentication(Authentication authentication)
        {
            var cacheKeyForAuthToken = SecureCacheKeys.CreateKeyForAuthToken();
            await _securityCache.InsertToSecureStorage(cacheKeyForAuthToken, authentication);
        }

        private async Task PopulateCurrentAuthenticationFromCache()
        {
           var cacheKey = SecureCacheKeys.CreateKeyForAuthToken();

            var diskAuthentication = await _securityCache.GetObjectFromSecureStorage<Authentication>(cacheKey);

            _currentAuthentication = diskAuthentication as Authentication;
        }

        /// <summary>
        /// Checks presence only, not expiry; an expired login still counts as authenticated until a
        /// refresh fails.
        /// </summary>
        public bool IsAuthenticated()
        {
            return _currentAuthentication != null;
        }

        public Task InvalidateAuthentication()
        {
            return ClearCurrentAuthentication();
        }

        private async Task<GMTokenResponse> RequestPasswordTokenAsync(PasswordTokenRequest request)
        {
            GMTokenResponse response = await _tokenRequestClient.RequestPasswordTokenAsync(request).ConfigureAwait(false);

            // An error response becomes null, which TryAuthenticateAsync reports as a Failure
            // without an exception.
            if (response.IsError)
            {
                return null;
            }

            return response;
        }

        public async Task<AuthenticationResult> AuthenticateAsync(string authenticationServerAddress, string username, string password)
        {
            try
            {
                // The previous login is cleared first, so a rejected or failed sign-in leaves the
                // user signed out.
                await InvalidateAuthentication();

                return await TryAuthenticateAsync(authenticationServerAddress, username, password);
            }
            catch(Exception ex)
            {
                return new AuthenticationResult.Failure(ex);
            }
        }

        private async Task<AuthenticationResult> TryAuthenticateAsync(string authenticationServerAddress, string username, string password)
        {
            PasswordTokenRequest tokenRequest = CreatePasswordTokenRequest(authenticationServerAddress, username, password);

            GMTokenResponse response = await RequestPasswordTokenAsync(tokenRequest);

            if(response == null)
            {
                return new AuthenticationResult.Failure();
            }

            // Stored before Success is built, so the returned Authentication is the same instance
            // now held in memory.
            await SetCurrentAuthentication(CreateAuthentication(authenticationServerAddress, username, response));

            return new AuthenticationResult.Success(_currentAuthentication);
        }

        private PasswordTokenRequest CreatePasswordTokenRequest(string authenticationServerAddress, string username, string password)
        {
            string authEndpoint = GetAuthenticationEndpoint(authenticationServerAddress);
            var identity = _authIdentityProvider.GetIdentitySettings();

            // Requests the offline_access scope, the OpenID Connect scope for obtaining a refresh
            // token, which RefreshAuthenticationAsync later depends on.
            return new PasswordTokenRequest
            {
                Address = authEndpoint,
                Method = System.Net.Http.HttpMethod.Post,
                ClientId = identity.ClientId,
                ClientSecret = identity.ClientSecret,
                Scope = "api1 offline_access",
                UserName = username,
                Password = password,
            };
        }

        private string GetAuthenticationEndpoint(string authenticationServerAddress)
        {
            // Trailing slashes are trimmed first, so 'server/' and 'server' both yield
            // 'server/connect/token'.
            return $"{authenticationServerAddress.TrimEnd('/')}/connect/token";
        }

        private RefreshTokenRequest CreateRefreshTokenRequest(Authentication authentication)
        {
            var identity = _authIdentityProvider.GetIdentitySettings();
            var address = GetAuthenticationEndpoint(authentication.AuthenticationServerAddress);
            return new RefreshTokenRequest
            {
                Address = address,
                ClientId = identity.ClientId,
                ClientSecret = identity.ClientSecret,
                RefreshToken = authentication.RefreshToken
            };
        }

        private async Task<GMTokenResponse> RequestRefreshTokenAsync(RefreshTokenRequest request)
        {
            GMTokenResponse response = await _tokenRequestClient.RequestRefreshTokenAsync(request);

            // A null response and an error response are both mapped to null.
            if (response?.IsError??true)
            {
                return null;
            }

            return response;
        }

        public async Task<AuthenticationResult> RefreshAuthenticationAsync()
        {
            try
            {
                return await TryRefreshAuthenticationAsync();
            }
            catch(Exception ex)
            {
                // Any exception during refresh also signs the user out, the same as a rejected
                // refresh token.
                await ClearCurrentAuthentication();

                return new AuthenticationResult.Failure(ex);
            }
        }

        private async Task<AuthenticationResult> TryRefreshAuthenticationAsync()
        {
            if(_currentAuthentication == null)
            {
                return new AuthenticationResult.Failure();
            }

            RefreshTokenRequest request = CreateRefreshTokenRequest(_currentAuthentication);

            GMTokenResponse response = await RequestRefreshTokenAsync(request);

            if (response == null)
            {
                await ClearCurrentAuthentication();
            
                return new AuthenticationResult.Failure();
            }

            // Only tokens and expiry come from the refresh response; server address, user name,
            // user id and language are carried over from the previous login.
            await SetCurrentAuthentication(new Authentication(_currentAuthentication.AuthenticationServerAddress, _currentAuthentication.UserName, _currentAuthentication.UserId, response.AccessToken, response.RefreshToken, GetTokenExpiresTimeStamp(response.ExpiresIn), _currentAuthentication.UserLanguage));

            return new AuthenticationResult.Success(_currentAuthentication);
        }

        private Authentication CreateAuthentication(string authenticationServerAddress, string userName, GMTokenResponse response)
        {
            return new Authentication(authenticationServerAddress, userName, response.UserId, response.AccessToken, response.RefreshToken, GetTokenExpiresTimeStamp(response.ExpiresIn), response.UserLanguage);
        }

        private long GetTokenExpiresTimeStamp(long expiresIn)
        {
            // DateTime ticks are 100 ns each, so 10,000,000 make one second.
            const long ticksInSecond = 10000000;
            // Sixty seconds are taken off so the token is treated as expired a minute early.
            // Example: expiresIn 3600 gives 3540 × 10,000,000 = 35,400,000,000 ticks added to now;
            // an expiresIn under 60 yields a timestamp already past, forcing a refresh on the next
            // check.
            long expiresTimestampSecond = (expiresIn - 60) * ticksInSecond;
            return DateTime.UtcNow.Ticks + expiresTimestampSecond;
        }

        public async Task<AuthenticationResult> RefreshAuthenticationIfRequired()
        {
            if(_currentAuthentication == null)
            {
                return new AuthenticationResult.Failure();
            }

            // Compares current UTC ticks with the stored deadline; once past, a refresh runs, and
            // a failed refresh clears the login.
            if(DateTime.UtcNow.Ticks > _currentAuthentication.ExpiresTimeStamp)
            {
                return await RefreshAuthenticationAsync();
            }

            return new AuthenticationResult.Success(_currentAuthentication);
        }

        public Authentication GetCurrentAuthentication()
        {
            return _currentAuthentication;
        }
    }
}

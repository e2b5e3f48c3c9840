/*
 * Runs the app's API client against the StubServer host. ServerFixture builds and starts one
 * server per test class on loopback. Each test signs in anew through SignIn, which makes the
 * server's address current in an in-memory address manager, authenticates as anna and builds a
 * GMApiClient over that session. The first test checks that a refresh yields a new access token,
 * and that a client restored from a cache with an unrecognised token recovers after the server's
 * 401. The second checks the not-found error and the offline switch. MemoryStorage, MemoryCache
 * and EnglishLocalization keep storage, the token cache and the language in process memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Droid.Services;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.ServerIntegration.RestClient;
using Caltevia.Manager.Mobile.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, one per test class.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Kept so that DisposeAsync stops and releases the same host that InitializeAsync started.
        /// </summary>
        public WebApplication App { get; private set; }
        /// <summary>
        /// Base URL the server actually bound; the tests build the identity and API addresses from
        /// it.
        /// </summary>
        public string Address { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the operating system pick any free port, so fixtures started at the same
            // time don't collide.
            App = StubServer.ServerHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            // Urls holds the real port only once StartAsync has bound it; the first entry is taken
            // because only one URL was asked for.
            Address = App.Urls.First();
        }

        public async Task DisposeAsync() => await App.DisposeAsync();
    }

    /// <summary>
    /// The project's GMApiClient, signed in through its Authenticator and HttpTokenRequestClient,
    /// against the stand-in server.
    /// </summary>
    public class ApiClientTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Customer id that the user-info calls are scoped to.
        /// </summary>
        static readonly Guid Harbour = Guid.Parse("c1000000-0000-4000-8000-000000000001");
        /// <summary>
        /// User id that GetUserInfo is expected to report for anna.
        /// </summary>
        static readonly Guid Anna = Guid.Parse("a0000000-0000-4000-8000-00000000000a");

        readonly ServerFixture server;

        public ApiClientTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Everything one sign-in produced, kept together so a test can refresh, reuse the address
        /// manager or call the API on the same session.
        /// </summary>
        class Session
        {
            public BackendAddressManager Addresses;
            public Authenticator Auth;
            public AuthenticationResult Result;
            public GMApiClient Api;
            /// <summary>
            /// Null when the sign-in didn't give AuthenticationResult.Success, so a test that reads
            /// it fails at once.
            /// </summary>
            public Authentication Current => (Result as AuthenticationResult.Success)?.Authentication;
        }

        async Task<Session> SignIn()
        {
            var session = new Session { Addresses = new BackendAddressManager(new MemoryStorage()) };
            // Two comma-separated parts, the server root and its /api/v1 path; the IdpAddress
            // derived from it is what AuthenticateAsync gets below, and the second argument is a
            // fresh Guid string for each session.
            var address = new BackendAddress($"{server.Address},{server.Address}/api/v1", Guid.NewGuid().ToString());
            // Made current before the client is built, because GMApiClient is handed this same
            // manager.
            await session.Addresses.SetCurrent(address);
            // A separate MemoryCache for each session, so tokens from one sign-in never reach
            // another.
            session.Auth = new Authenticator(new HttpTokenRequestClient(), new AndroidOAuth2ClientIdentityProvider(), new MemoryCache());
            // The result isn't checked here; Current turns a failed sign-in into null for the
            // tests.
            session.Result = await session.Auth.AuthenticateAsync(address.IdpAddress, "anna", "anna-pass");
            session.Api = new GMApiClient(session.Auth, new GMRestClient(), new EnglishLocalization(), session.Addresses);
            return session;
        }

        [Fact]
        public async Task ARefreshGivesANewToken_AndAnUnknownTokenIsRefreshedByTheClient()
        {
            var anna = await SignIn();
            var first = anna.Current;
            // Assert.IsType fails on any non-success result and also casts it, giving the
            // refreshed Authentication.
            var refreshed = Assert.IsType<AuthenticationResult.Success>(await anna.Auth.RefreshAuthenticationAsync()).Authentication;
            Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
            // Calling through the same authenticator shows the server accepts the refreshed token.
            Assert.Equal(Anna, (await anna.Api.GetUserInfo(Harbour)).UserGuid);

            // A stored session whose access token the server doesn't know: the 401 makes the client
            // refresh and send the call again.
            var cache = new MemoryCache();
            // Seeds the token key with the real refresh token but an access token the server never
            // issued; the expiry an hour ahead, in ticks, means only the server's 401 can expose
            // it.
            await cache.InsertToSecureStorage(SecureCacheKeys.CreateKeyForAuthToken(), new Authentication(refreshed.AuthenticationServerAddress, refreshed.UserName,
                refreshed.UserId, "unknown-token", refreshed.RefreshToken, DateTime.UtcNow.AddHours(1).Ticks, refreshed.UserLanguage));
            var restored = new Authenticator(new HttpTokenRequestClient(), new AndroidOAuth2ClientIdentityProvider(), cache);
            // Loads the seeded session from the cache; it must run before the client makes its
            // first call.
            await restored.Initialize();
            // Reuses anna's address manager, so this client calls the same server.
            var api = new GMApiClient(restored, new GMRestClient(), new EnglishLocalization(), anna.Addresses);
            // The call can only succeed if the 401 led to a refresh and a resend; "fi" is anna's
            // language as the server reports it.
            Assert.Equal("fi", (await api.GetUserInfo(Harbour)).LanguageCode);
            // The current session now carries the token the refresh returned.
            Assert.NotEqual("unknown-token", restored.GetCurrentAuthentication().AccessToken);
        }

        [Fact]
        public async Task AnUnknownIdIsNotFound_AndAnOfflineClientRaisesOffline()
        {
            var api = (await SignIn()).Api;
            // 999999 is an id the server is expected not to know.
            var missing = await Assert.ThrowsAsync<GMApiException>(() => api.GetServiceRequest(999999, Harbour));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            // The error message names the id that was asked for.
            Assert.Contains("999999", missing.Message);

            // Switched offline, the client throws instead of returning data.
            api.SetConnectivity(ConnectionState.Offline);
            // GMOfflineException is internal to the app's assembly.
            Assert.Equal("GMOfflineException", (await Assert.ThrowsAnyAsync<Exception>(() => api.GetCustomers())).GetType().Name);
            api.SetConnectivity(ConnectionState.Online);
            // Back online, the same client instance works again; 2 is the number of customers the
            // server lists.
            Assert.Equal(2, (await api.GetCustomers()).Count);
        }

        /// <summary>
        /// ISecureStorage over a dictionary; GetAsync gives null for a key that was never set.
        /// </summary>
        class MemoryStorage : ISecureStorage
        {
            readonly Dictionary<string, string> values = new Dictionary<string, string>();
            public Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var v) ? v : null);
            public bool Remove(string key) => values.Remove(key);
            public Task SetAsync(string key, string value) { values[key] = value; return Task.CompletedTask; }
        }

        /// <summary>
        /// ISecureCache over a dictionary; objects are kept as given, so a read returns the same
        /// instance that was inserted.
        /// </summary>
        class MemoryCache : ISecureCache
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public Task InsertToSecureStorage<T>(string key, T data) { values[key] = data; return Task.CompletedTask; }
            public Task<object> GetObjectFromSecureStorage<T>(string key) => Task.FromResult(values.TryGetValue(key, out var v) ? v : null);
            public Task InvalidateObjectFromSecureStorage(string key) { values.Remove(key); return Task.CompletedTask; }
            public Task ClearCache(bool persistAuthToken)
            {
                // With persistAuthToken true, every key except the auth-token key goes; with
                // false, all go. ToList takes a snapshot first, because removing entries while
                // enumerating the dictionary's keys throws.
                foreach (var key in values.Keys.Where(k => !persistAuthToken || k != SecureCacheKeys.CreateKeyForAuthToken()).ToList())
                    values.Remove(key);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Fixes the client's culture to English, whatever the machine's culture is.
        /// </summary>
        class EnglishLocalization : ILocalization
        {
            public CultureInfo Culture => CultureInfo.GetCultureInfo("en");
            /// <summary>
            /// Builds a new Resources on each read, always on the same culture.
            /// </summary>
            public Resources LocalizedResources => new Resources(Culture);
        }
    }
}

using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Nito.AsyncEx.Synchronous;

namespace Caltevia.Manager.Mobile.Services.Login
{
	/// <summary>
	/// Signs users in and out and keeps the current user provider in step with the authenticator.
	/// After a successful sign-in at the default address, it tries once per user to move to the
	/// preferred identity address.
	/// </summary>
	public class LoginService : ILoginService
	{
		private class InternalAuthenticationResult
		{
			public AuthenticationResult Result { get; }
			public AddressMigrationData AddressMigrationData { get; }

			public InternalAuthenticationResult(AuthenticationResult result, AddressMigrationData addressMigrationData)
			{
				Result = result;
				AddressMigrationData = addressMigrationData;
			}
		}

		/// <summary>
		/// Secure storage key for the list of usernames that have already moved to the preferred
		/// address.
		/// </summary>
		private const string migratedToNewIdpFlags = "MIGRATED_TO_NEW_IDP_FLAGS";

		private readonly IErrorLogger                     _errorLogger;
		private readonly IAuthenticator                   _authenticator;
		private readonly IBackendAddressManager           _backendAddressManager;
		private readonly IPreferredBackendAddressResolver _preferredIdpAddressResolver;
		private readonly ICurrentUserProvider             _currentUserProvider;
		private readonly ISecureStorage                   _secureStorage;

		public LoginService(IErrorLogger errorLogger, IAuthenticator authenticator, IBackendAddressManager backendAddressManager, ICurrentUserProvider currentUserProvider, IPreferredBackendAddressResolver preferredIdpAddressResolver, ISecureStorage secureStorage)
		{
			_errorLogger = errorLogger;
			_authenticator = authenticator;
			_backendAddressManager = backendAddressManager;
			_preferredIdpAddressResolver = preferredIdpAddressResolver;
			_currentUserProvider = currentUserProvider;
			_secureStorage = secureStorage;
		}

		public async Task Initialize()
		{
			await _authenticator.Initialize();
			UpdateUserProviderFromAuthentication(_authenticator.GetCurrentAuthentication());
		}

		private void UpdateUserProviderFromAuthentication(Authentication authentication)
		{
			if (authentication != null)
			{
				_currentUserProvider.Username = authentication.UserName;
				_currentUserProvider.UserId = authentication.UserId;
			}
			else
			{
				_currentUserProvider.Username = null;
				_currentUserProvider.UserId = null;
			}
		}

		private void UpdateUserProviderFromAuthenticationResult(AuthenticationResult authenticationResult)
		{
			Authentication result = null;

			// Anything other than a success, including a null result, clears the current user.
			if (authenticationResult is AuthenticationResult.Success successfulAuthenticationResult)
			{
				result = successfulAuthenticationResult.Authentication;
			}

			UpdateUserProviderFromAuthentication(result);
		}

		private void ClearUserProvider()
		{
			_currentUserProvider.Username = null;
			_currentUserProvider.UserId = null;
		}

		public bool IsLoggedIn()
		{
			return _authenticator.IsAuthenticated();
		}

		private void LogLoginFailure(LoginResult result)
		{
			if (result is LoginResult.Failure failure)
			{
				LogException(failure.Ex);
			}
		}

		private void LogException(Exception ex)
		{
			if (ex != null)
			{
				_errorLogger.Log(ex);
			}
		}

		public async Task<LoginResult> LoginAsync(string username, string password)
		{
			try
			{
				// Expected failures come back as results rather than exceptions, so they are
				// logged here as well as in the catch.
				LoginResult result = await TryLoginAsync(username, password);

				// Log failure results. Should succeed because needs to know where failures are coming from.
				LogLoginFailure(result);

				return result;
			}
			catch (Exception ex)
			{
				// Log unknown exception.
				LogException(ex);

				// Exceptions never escape; the caller always gets a LoginResult.
				return new LoginResult.Failure(FailureTypeEnum.Unknown, ex);
			}
		}

		private async Task<LoginResult> TryLoginAsync(string username, string password)
		{
			InternalAuthenticationResult authenticationResult = await Authenticate(username, password);

			UpdateUserProviderFromAuthenticationResult(authenticationResult.Result);

			if (authenticationResult.Result is AuthenticationResult.Success successfulAuthenticationResult)
			{
				return new LoginResult.Success(new LoginData(
					username,
					successfulAuthenticationResult.Authentication.UserId,
					successfulAuthenticationResult.Authentication.UserLanguage
					), authenticationResult.AddressMigrationData);
			}
			else
			{
				// Assumes a non-success result is always a Failure. Any other subtype would reach
				// CreateLoginResultFailure as null.
				return CreateLoginResultFailure(authenticationResult.Result as AuthenticationResult.Failure);
			}
		}

		private async Task UpdatePresetUsernameForCurrentBackendAddress(string username)
		{
			// With no current address, the preset username goes on a new address with no IdP
			// address or name.
			BackendAddress currentAddress = await _backendAddressManager.GetCurrent() ?? new BackendAddress
					(null, null);

			currentAddress.PresetUsername = username;
			await _backendAddressManager.SetPresetUsername(currentAddress);
		}

		private LoginResult CreateLoginResultFailure(AuthenticationResult.Failure authenticationResult)
		{
			// If auth fails then it's invalid login by default.
			FailureTypeEnum failureType = FailureTypeEnum.InvalidLogin;

			// A failure without an exception is a rejected login. With an exception it is a
			// connection error or unknown.
			Exception ex = authenticationResult.Ex;

			// Try to find reasons for failure.
			if (ex != null)
			{
				if (ex is HttpRequestException)
				{
					// Set more specific error type in the case connection error.
					failureType = FailureTypeEnum.ConnectionError;
				}
				else
				{
					// All other result failures are unknown.
					failureType = FailureTypeEnum.Unknown;
				}
			}

			return new LoginResult.Failure(failureType, ex);
		}

		/// <summary>
		/// The first sign-in always uses the current or default address. A successful migration
		/// replaces the result, so the caller sees the sign-in at the preferred address.
		/// </summary>
		private async Task<InternalAuthenticationResult> Authenticate(string username, string password)
		{
			IBackendAddress currentBackendAddress = await _backendAddressManager.GetCurrentOrDefault();

			AuthenticationResult authenticationResult = await _authenticator.AuthenticateAsync
				(currentBackendAddress.IdpAddress, username, password);

			InternalAuthenticationResult internalAuthenticationResult = new InternalAuthenticationResult(authenticationResult, null);

			if (internalAuthenticationResult.Result is AuthenticationResult.Success)
			{
				// Runs before the migration so the address just used keeps the username even if
				// the migration later changes the current address.
				await UpdatePresetUsernameForCurrentBackendAddress(username);

				if (await ShouldMigrateToSingleMasterIdp(currentBackendAddress, username))
				{
					InternalAuthenticationResult secondResult = await MigrateToSingleMasterIdp(currentBackendAddress, username, password);
					// Null means no migration was attempted, so the first successful result
					// stands.
					if (secondResult != null)
					{
						internalAuthenticationResult = secondResult;
					}
				}
			}
			return internalAuthenticationResult;
		}

		private async Task<bool> ShouldMigrateToSingleMasterIdp(IBackendAddress backendAddress, string username)
		{
			// A null username can't be recorded as migrated, so it never triggers a migration.
			if (username == null)
			{
				return false;
			}

			IBackendAddress defaultAddress = _backendAddressManager.GetDefault();

			// Not default backend address
			if (!backendAddress.Equals(defaultAddress))
			{
				return false;
			}

			// Already migrated
			if (await IsMigratedToSingleMasterIdp(username))
			{
				return false;
			}

			return true;
		}


		private async Task AddPreferredIdpAddressIntoAddressManagerAndSetAsCurrent(BackendAddress newAddress)
		{
			// Called only for its effect on the manager; the return value is ignored.
			await _backendAddressManager.GetCurrentOrDefault();

			List<BackendAddress> addresses = (await _backendAddressManager.GetAddresses()) ?? new List<BackendAddress>();

			// SingleOrDefault throws if the list holds more than one equal address.
			BackendAddress existingMatch = addresses.SingleOrDefault(x => x.Equals(newAddress));

			BackendAddress newCurrentAddress;

			// A new address is saved to the list before it becomes current, so the current address
			// is always one in the stored list.
			if (existingMatch == null)
			{
				addresses.Add(newAddress);
				await _backendAddressManager.SetAddresses(addresses);
				newCurrentAddress = newAddress;
			}
			else
			{
				// The backend address is already added by user. It should possibly not touch it, but there's no good way to currently handle
				// it when there needs to be an IdP migration.
				// Could use user given name, but how would this remember that on next time? One way would be to store preferred address ->
				// user given name mapping into secure storage. But there's currently no way to determine whether address has been migrated to
				// server master IdP unless it's stored in secure storage...
				newCurrentAddress = existingMatch;
			}

			await _backendAddressManager.SetCurrent(newCurrentAddress);
		}

		private static BackendAddress ConvertToBackendAdderess(AddressString preferredAddress)
		{
			// Each conversion gives the address a fresh GUID as its name. An address already in
			// the list is reused, so its existing name stays.
			return new BackendAddress(preferredAddress.Value, Guid.NewGuid().ToString());
		}

		private async Task<InternalAuthenticationResult> MigrateToSingleMasterIdp(IBackendAddress currentBackendAddress, string username, string password)
		{
			// Sign-in has already succeeded at the current address here. Returning null keeps that
			// result.
			AddressString preferredAddress = await _preferredIdpAddressResolver.ResolvePreferredBackendAddress();

			// Preferred address couldn't be resolved for some reason (e.g. old manager version doesn't support resolving any address).
			if (preferredAddress == null || string.IsNullOrWhiteSpace(preferredAddress.Value))
			{
				return null;
			}

			BackendAddress newAddress = ConvertToBackendAdderess(preferredAddress);

			// Address is same => migrated
			if (newAddress.IdpAddress == currentBackendAddress.IdpAddress)
			{
				// Doesn't need store because didn't change...
				return null;
			}

			// Authenticate with the newly resolved preferred address... Which is possibly never used if the user has more than one backend address!
			AuthenticationResult reauthenticationResult = await _authenticator.AuthenticateAsync(newAddress.IdpAddress, username, password);

			// Reauthentication was successful
			if (reauthenticationResult is AuthenticationResult.Success)
			{
				// Address, preset username and migrated flag change only after a successful
				// sign-in at the new address. A failure signs in again at the current address, as the
				// attempt dropped the first sign-in, and the migration is tried again next time.
				await AddPreferredIdpAddressIntoAddressManagerAndSetAsCurrent(newAddress);

				// Update preset username for the newly created backend address.
				await UpdatePresetUsernameForCurrentBackendAddress(username);

				await MarkUserMigratedToSingleMasterIdp(username);
			}
			else
			{
				return new InternalAuthenticationResult(await _authenticator.AuthenticateAsync(currentBackendAddress.IdpAddress, username, password), null);
			}

			return new InternalAuthenticationResult(reauthenticationResult, new AddressMigrationData(newAddress.AddressString));
		}

		public async Task LogoutAsync()
		{
			await _authenticator.InvalidateAuthentication();
			ClearUserProvider();
		}

		public Task RefreshAccessTokenIfNeededAsync()
		{
			return _authenticator.RefreshAuthenticationIfRequired();
		}

		public async Task<bool> IsMigratedToSingleMasterIdp(string username)
		{
			if (username == null)
			{
				return false;
			}

			List<string> usernames = await _secureStorage.GetFromSecureStorage<List<string>>(migratedToNewIdpFlags);

			// A missing stored list means no user has been migrated yet.
			if (usernames != null && usernames.Contains(username))
			{
				return true;
			}

			return false;
		}

		public async Task MarkUserMigratedToSingleMasterIdp(string username)
		{
			// Read, add, write without locking. Two marks running at the same time could lose one
			// username.
			List<string> usernames = (await _secureStorage.GetFromSecureStorage<List<string>>(migratedToNewIdpFlags)) ?? new List<string>();

			// Keeps each username in the list only once.
			if (usernames.Contains(username))
			{
				return;
			}

			usernames.Add(username);
			await _secureStorage.SetToSecureStorage(migratedToNewIdpFlags, usernames);
		}
	}
}

using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System.Net.Http;
using System.Threading.Tasks;
using Nito.AsyncEx.Synchronous;
using System.Net;

using System;

namespace Caltevia.Manager.Mobile.Services.Login
{
	/// <summary>
	/// Note: This doesn't require authentication because auth cannot be done without knowing the idp address...
	/// </summary>
	public class PreferredIdpAddressResolver : IPreferredBackendAddressResolver
	{
		private readonly IRuntimeInformation       runtimeInformation;
		private readonly GMApiClient               api;

		public PreferredIdpAddressResolver(IRuntimeInformation runtimeInformation, GMApiClient api)
		{
			this.runtimeInformation = runtimeInformation;
			this.api                = api;
		}

		/// <summary>
		/// Returns null when the server doesn't offer this endpoint. Other errors reach the caller
		/// and are caught by LoginService.LoginAsync.
		/// </summary>
		public async Task<AddressString> ResolvePreferredBackendAddress()
		{
			try
			{
				// Sends the app's assembly version with the request.
				return await api.GetPreferredLoginAddress(runtimeInformation.AssemblyVersion);
			}
			catch (GMApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
			{
				// Backward compatibility with manager v3.5.0
				return null;
			}
		}
	}
}

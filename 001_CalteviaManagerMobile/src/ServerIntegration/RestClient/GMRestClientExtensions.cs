/*
 * Points a REST client at the backend address manager's current or default API address. Call it
 * before building requests, because CreateRequest prefixes BaseUrl.
 */
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public static class GMRestClientExtensions
    {
        public static async Task SetApiAddress(this IRestClient restClient, IBackendAddressManager backendAddressManager)
        {
            var backendAddress = await backendAddressManager.GetCurrentOrDefault();
            restClient.BaseUrl = backendAddress.ApiAddress;
        }
    }
}

/*
 * Asynchronously resolves the preferred backend address as an AddressString.
 */
using System.Threading.Tasks;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services.Login
{
    public interface IPreferredBackendAddressResolver
    {
        Task<AddressString> ResolvePreferredBackendAddress();
    }
}

/*
 * Manages the list of backend addresses, the current selection and a preset username per address.
 * Every member is asynchronous except GetDefault. GetDefault and GetCurrentOrDefault return
 * IBackendAddress, while GetCurrent returns the concrete BackendAddress.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IBackendAddressManager
    {
        Task<List<BackendAddress>> GetAddresses();

        Task SetAddresses(IEnumerable<BackendAddress> addresses);

        IBackendAddress GetDefault();

        Task<IBackendAddress> GetCurrentOrDefault();

        Task<BackendAddress> GetCurrent();

        Task SetCurrent(BackendAddress address);

        Task SetPresetUsername(BackendAddress address);

        Task<string> GetPresetUsername(BackendAddress address);
    }
}

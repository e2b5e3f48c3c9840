/*
 * Keeps three values in secure storage, each as a JSON string: the list of saved backend
 * addresses, the current address, and a username for addresses that are not in the list. Reads
 * repair old data. A current address with no Guid is deleted. List entries without a Guid get a
 * new one, and the list is saved again. GetCurrentOrDefault falls back to DefaultBackendAddress
 * when no usable current address exists. Preset usernames are matched to list entries by Guid
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Services
{
    public class BackendAddressManager : IBackendAddressManager
    {
        const string backendAddressesKey = "BACKEND_ADDRESSES";
        const string currentBackendAddressKey = "CURRENT_BACKEND_ADDRESS";
        const string defaultAddressUsername = "DEFAULT_ADDRESS_USERNAME";

        private readonly ISecureStorage _secureStorage;

        public BackendAddressManager(ISecureStorage secureStorage)
        {
            _secureStorage = secureStorage;
        }

        public IBackendAddress GetDefault()
        {
            return new DefaultBackendAddress();
        }

        public async Task<IBackendAddress> GetCurrentOrDefault()
        {
            var current = await GetCurrent();
            // A current address that is missing, blank, unreadable or has no Guid falls back to a
            // new default address.
            return current ?? GetDefault();
        }

        public async Task<BackendAddress> GetCurrent()
        {
            var currentString = await _secureStorage.GetAsync(currentBackendAddressKey);
            // A blank value returns null without touching storage.
            if (string.IsNullOrWhiteSpace(currentString))
            {
                return null;
            }

            try
            {
                var current = JsonConvert.DeserializeObject<BackendAddress>(currentString);

                //Bugfix: handle situation where app is updated, but
                //the migrations (which assign a Guid for all saved addresses) did not apply
                //to the current one
                if (string.IsNullOrEmpty(current.Guid))
                {
                    // Deleting the stored value means the same Guid-less entry is not read again
                    // on every later call.
                    await SetCurrent(null);
                    return null;
                }
                return current;
            }
            catch (Exception)
            {

                // Unreadable JSON is also deleted. JSON null lands here too, because reading
                // current.Guid on a null result throws.
                await SetCurrent(null);
                return null;
            }
        }

        public async Task SetCurrent(BackendAddress address)
        {
            // A null address or a null AddressString removes the key instead of storing JSON.
            if (address == null || address.AddressString == null)
            {
                _secureStorage.Remove(currentBackendAddressKey);
            }
            else
            {
                await _secureStorage.SetAsync(currentBackendAddressKey, JsonConvert.SerializeObject(address));
            }
        }

        private async Task SaveAddresses(IEnumerable<BackendAddress> addresses)
        {
            await SetToSecureStorage(backendAddressesKey, addresses);
        }

        /// <summary>
        /// Any failure while writing is caught and dropped, so SaveAddresses, SetAddresses and the
        /// default username setter report nothing when a write does not happen.
        /// </summary>
        private async Task SetToSecureStorage<T>(string key, T content)
        {
            try
            {
                await _secureStorage.SetAsync(key, JsonConvert.SerializeObject(content));
            }
            catch (Exception)
            {
            }
        }

        public async Task<List<BackendAddress>> GetAddresses()
        {
            var result = await _secureStorage.GetAsync(backendAddressesKey);
            // An absent or empty value gives a new empty list; malformed JSON throws from the
            // deserialize below.
            if (string.IsNullOrEmpty(result))
            {
                return new List<BackendAddress>();
            }
            var addresses = JsonConvert.DeserializeObject<List<BackendAddress>>(result);

            // bugfix: put old list items into new flow with guid 
            var persistGeneratedGuids = false;
            // Example: three saved entries, one without a Guid. That entry gets a fresh Guid and
            // the whole list is written back once, so later reads see the same Guid.
            addresses.ForEach(x =>
            {
                if (string.IsNullOrEmpty(x.Guid))
                {
                    x.Guid = Guid.NewGuid().ToString();
                    persistGeneratedGuids = true;
                }
            });

            if (persistGeneratedGuids)
            {
                await SaveAddresses(addresses);
            }

            return addresses;
        }

        public async Task SetAddresses(IEnumerable<BackendAddress> updatedAddresses)
        {
            await SaveAddresses(updatedAddresses);
        }

        public async Task SetPresetUsername(BackendAddress address)
        {
            var addresses = await GetAddresses();
            // The lookup is by Guid only. An unknown Guid, including a null one when no stored
            // entry has a null Guid, means the address is not in the list.
            var matchingAddress = addresses.Where(x => x.Guid == address.Guid).FirstOrDefault();
            if (matchingAddress == null)
            {
                // The username goes to the separate default-username key, and the address list is
                // not changed.
                await SetDefaultAddressUsername(address.PresetUsername);
                // address saved for the first time
            }
            else
            {
                // Set only the username. Do not accidentally overwrite always using the existing address, 
                // because the username has theoretically been updated somewhere else, but we may not always have a valid address
                var addr = addresses.Where(x => x.Guid == address.Guid).FirstOrDefault();
                // Only PresetUsername changes on the stored entry; its other fields stay as they
                // were saved, even if the passed address differs.
                addr.PresetUsername = address.PresetUsername;
                await SetAddresses(addresses);

            }
        }

        private async Task SetDefaultAddressUsername(string username)
        {
            await SetToSecureStorage(defaultAddressUsername, username);
        }

        public async Task<string> GetPresetUsername(BackendAddress address)
        {
            string username;
            // A null address, or one without a Guid, reads the default-username key. A Guid that
            // is not in the list gives an empty string, not the default username.
            if (address?.Guid != null)
            {
                var addresses = await GetAddresses();
                username = addresses.Where(x => x.Guid == address.Guid).FirstOrDefault()?.PresetUsername ?? string.Empty;
            }
            else
            {
                var result = await _secureStorage.GetAsync(defaultAddressUsername);
                // The value was written as JSON by SetToSecureStorage, so it is deserialized back
                // into a plain string.
                username = result != null ? JsonConvert.DeserializeObject<string>(result) : string.Empty;
            }

            return username;
        }

        private bool IsEqualToDefaultAddress(IBackendAddress address)
        {
            if (address == null)
            {
                return false;
            }
            var defaultAddr = GetDefault();
            // The result depends on the address type's own Equals against a new
            // DefaultBackendAddress; a null address is never equal.
            return address.Equals(defaultAddr);
        }
    }
}

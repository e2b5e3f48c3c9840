/*
 * Adapts the Xamarin.Essentials SecureStorage API to the app's ISecureStorage interface, passing
 * each get, set and remove call straight through with the same key and value.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Services
{
	public class XamarinEssentialsSecureStorage : ISecureStorage
	{
		public Task<string> GetAsync(string key)
		{
			return SecureStorage.GetAsync(key);
		}

		public bool Remove(string key)
		{
			return SecureStorage.Remove(key);
		}

		public Task SetAsync(string key, string value)
		{
			return SecureStorage.SetAsync(key, value);
		}
	}
}

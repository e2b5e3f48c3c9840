/*
 * Stores objects in secure storage as JSON strings and reads them back via Newtonsoft.Json.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Services
{
    public static class SecureStorageExtensions
    {
        public static async Task<T> GetFromSecureStorage<T>(this ISecureStorage self, string key) where T : class
        {
            var content = await self.GetAsync(key);

            // A missing key yields null instead of a deserialization attempt; the where T : class
            // constraint allows that null.
            return content == null ? null : JsonConvert.DeserializeObject<T>(content);
        }

        public static async Task SetToSecureStorage<T>(this ISecureStorage self, string key, T content)
        {
            await self.SetAsync(key, JsonConvert.SerializeObject(content));
        }
    }
}

/*
 * Stores objects in Akavache's secure blob cache as JSON bytes made by ByteArrayConverter, and
 * reads them back as their own runtime types. Reads never throw: any failure, including a key that
 * is not in the cache, becomes default(T). ClearCache wipes every entry. It reads the auth token
 * before the wipe so that it can write the token back afterwards, or drop it.
 */
using Akavache;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile
{
    public class SecureCache : ISecureCache
    {
        private ISecureBlobCache Cache { get; set; } = BlobCache.Secure;

        private readonly ByteArrayConverter byteConverter = new ByteArrayConverter();

        public SecureCache()
        {

        }

        /// <summary>
        /// The result is typed object, not T, so callers must cast it; the JSON type names decide
        /// what the object really is.
        /// </summary>
        public async Task<object> GetObjectFromSecureStorage<T>(string key)
        {
			try
			{
				var result = await this.Cache.Get(key);
				// Cached values are JSON bytes with type names, so the object comes back as its
				// own type.
				var returnObject = byteConverter.ByteArrayToObject(result);
				return returnObject;
			}
            catch (Exception e)
            {
				return default(T);
            }
        }

        public async Task InsertToSecureStorage<T>(string key, T data)
        {
            var cacheObject = byteConverter.ObjectToByteArray(data);
            await this.Cache.Insert(key, cacheObject);
        }

        public async Task InvalidateObjectFromSecureStorage(string key)
        {
            await this.Cache.Invalidate(key);
        }

        // Keeps the token object over the clearing of the cache when requested
        public async Task ClearCache(bool persistAuthToken)
        {
            var key = SecureCacheKeys.CreateKeyForAuthToken();
            // This read must come before InvalidateAll, because the token can no longer be read
            // after the wipe.
            var token = await this.GetObjectFromSecureStorage<Authorization.Authentication>(key);
            await Cache.InvalidateAll();

             if (persistAuthToken && token != default(object))
            {
                // The token is serialized again with its runtime type name, so a later read still
                // returns the same type even though T is object here.
                await InsertToSecureStorage(key, token);
            }
            else
            {
                await InvalidateObjectFromSecureStorage(SecureCacheKeys.CreateKeyForAuthToken());
            }
        }

       
    }
}

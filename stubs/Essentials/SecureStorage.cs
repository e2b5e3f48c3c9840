// Stand-in for Xamarin.Essentials' SecureStorage (the device's key store): values kept in memory for
// the life of the process.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        /// <summary>The stored value, or null.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            values[key] = value;
            return Task.CompletedTask;
        }

        /// <summary>True when there was a value to remove.</summary>
        public static bool Remove(string key) => values.TryRemove(key, out _);
    }
}

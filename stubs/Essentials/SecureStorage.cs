// Stand-in for Xamarin.Essentials' SecureStorage (the device's key store): values kept in memory, or in
// a file under the folder named by CALTEVIA_DATA_DIR when it is set, so they outlive the process.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Web;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly string file = Environment.GetEnvironmentVariable("CALTEVIA_DATA_DIR") is { Length: > 0 } folder
            ? Path.Combine(Directory.CreateDirectory(folder).FullName, "securestorage.txt") : null;
        static readonly ConcurrentDictionary<string, string> values = Load();

        /// <summary>The stored value, or null.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            values[key] = value;
            Save();
            return Task.CompletedTask;
        }

        /// <summary>True when there was a value to remove.</summary>
        public static bool Remove(string key)
        {
            var removed = values.TryRemove(key, out _);
            Save();
            return removed;
        }

        // One "key=value" line per entry, both URL-encoded.
        static ConcurrentDictionary<string, string> Load()
        {
            var loaded = new ConcurrentDictionary<string, string>();
            if (file != null && File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    var at = line.IndexOf('=');
                    loaded[HttpUtility.UrlDecode(line.Substring(0, at))] = HttpUtility.UrlDecode(line.Substring(at + 1));
                }
            return loaded;
        }

        static void Save()
        {
            if (file != null)
                lock (values)
                    File.WriteAllLines(file, System.Linq.Enumerable.Select(values, v => HttpUtility.UrlEncode(v.Key) + "=" + HttpUtility.UrlEncode(v.Value)));
        }
    }
}

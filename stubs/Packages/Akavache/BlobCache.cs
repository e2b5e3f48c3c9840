// Stand-in for Akavache's BlobCache (package not served): the app's blob stores, kept in memory, or in
// files under the folder named by CALTEVIA_DATA_DIR when it is set.
using System;
using System.IO;

namespace Akavache
{
    public static class BlobCache
    {
        static readonly object gate = new object();
        static IBlobCache localMachine;
        static ISecureBlobCache secure;

        /// <summary>Names the app's storage: the stores' file names start with it.</summary>
        public static string ApplicationName { get; set; }

        public static IBlobCache LocalMachine { get { EnsureInitialized(); return localMachine; } }

        public static ISecureBlobCache Secure { get { EnsureInitialized(); return secure; } }

        /// <summary>Creates the stores once; later calls keep them and what they hold.</summary>
        public static void EnsureInitialized()
        {
            lock (gate)
            {
                var folder = Environment.GetEnvironmentVariable("CALTEVIA_DATA_DIR");
                string File(string store) => string.IsNullOrEmpty(folder) ? null : Path.Combine(Directory.CreateDirectory(folder).FullName, $"{ApplicationName}.{store}.json");
                localMachine ??= new InMemoryBlobCache(File("local"));
                secure ??= new InMemoryBlobCache(File("secure"));
            }
        }
    }
}

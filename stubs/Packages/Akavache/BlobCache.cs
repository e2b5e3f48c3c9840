// Stand-in for Akavache's BlobCache (package not served): the app's blob stores, kept in memory.
namespace Akavache
{
    public static class BlobCache
    {
        static readonly object gate = new object();
        static IBlobCache localMachine;
        static ISecureBlobCache secure;

        /// <summary>Names the app's storage; the stores here live in memory, so it is only kept.</summary>
        public static string ApplicationName { get; set; }

        public static IBlobCache LocalMachine { get { EnsureInitialized(); return localMachine; } }

        public static ISecureBlobCache Secure { get { EnsureInitialized(); return secure; } }

        /// <summary>Creates the stores once; later calls keep them and what they hold.</summary>
        public static void EnsureInitialized()
        {
            lock (gate)
            {
                localMachine ??= new InMemoryBlobCache();
                secure ??= new InMemoryBlobCache();
            }
        }
    }
}

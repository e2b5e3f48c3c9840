using Akavache;
using Newtonsoft.Json;
using Splat;
using static Splat.Locator;

namespace Caltevia.Manager.Mobile.Core.Startup
{
    public static class AkavacheConfigure
    {
        public static void Configure()
        {
            // ApplicationName has to be set before EnsureInitialized, because the cache uses it to
            // place its storage. It matches AppConstants.APPLICATIONNAME but is written out here.
            BlobCache.ApplicationName = "CalteviaManager";
            BlobCache.EnsureInitialized();

            // Work to ensure that we are all able to read/write to BlobCaches.
            BlobCache.LocalMachine.InsertObject("initialization", true);

            // Configure SplatLocator to include TypeNameHandling on the JsonSerializer
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            // Registering this instance in Splat makes TypeNameHandling.Auto apply when a declared
            // type differs from the stored one.
            CurrentMutable.RegisterConstant(settings, typeof(JsonSerializerSettings));
        }
    }
}

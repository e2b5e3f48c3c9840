// Stand-in for Syncfusion.Licensing (package not served): keeps the key the app registers and checks
// nothing; no key is made for it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last registered, as given.</summary>
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;
    }
}

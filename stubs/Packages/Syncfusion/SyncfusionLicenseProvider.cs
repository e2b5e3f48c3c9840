// Stand-in for Syncfusion.Licensing (package not served): takes the key the app registers and checks
// nothing; no key is made for it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

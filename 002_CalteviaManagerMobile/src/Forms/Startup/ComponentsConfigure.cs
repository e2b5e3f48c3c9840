/*
 * Sets up third-party components at startup by registering the Syncfusion license first and then
 * running the Akavache configuration from the core startup code.
 */
using Caltevia.Manager.Mobile.Core.Startup;
using Syncfusion.Licensing;

namespace Caltevia.Manager.Mobile.Forms.Startup
{
    public static class ComponentsConfigure
    {
        public static void Configure()
        {
            InitSyncfusion();
            AkavacheConfigure.Configure();
        }

        private static void InitSyncfusion()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        }
    }
}

/*
 * Read-only runtime facts: package update time, assembly and device versions, map availability and
 * store address.
 */
namespace Caltevia.Manager.Mobile.Services
{
    public interface IRuntimeInformation
    {
		System.DateTime PackageUpdateTime{get;}
		string AssemblyVersion{get;}
		string DeviceVersion{get;}
		bool IsMapAvailable{get;}
		string PlatformStoreAddress { get; }
    }
}

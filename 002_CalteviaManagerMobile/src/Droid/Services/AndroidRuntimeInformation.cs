/*
 * Reports Android runtime facts through IRuntimeInformation: the installed package's last update
 * time, the executing assembly version, a device description, whether maps can be shown, and the
 * store address. The update time comes from PackageManager as Java epoch milliseconds and is
 * converted by JavaLongToDate.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Reflection;
using Device = Xamarin.Forms.Device;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public sealed class AndroidRuntimeInformation : IRuntimeInformation
    {
        public DateTime PackageUpdateTime
        {
            get
            {
                // Default flags ask for no extra package data, because only LastUpdateTime is
                // read.
                var javaLong = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.PackageName, default(PackageInfoFlags))
                    .LastUpdateTime;


                return JavaLongToDate(javaLong);
            }
        }


        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }


        public DateTime JavaLongToDate(long javaLong)
        {
            //java date 0 is 1 January 1970 But C# is 1 January 0001
            var d = new DateTime(1970, 1, 1);
            // java time "milliseconds" is equivalent to ticks divide by 10,000
            var ticks = (javaLong / 1000) * 10000000L;
            // Only whole seconds survive: javaLong 1500 becomes 1 second, which is 10,000,000
            // ticks past 1970, and the result's DateTimeKind is Unspecified.
            return new DateTime(d.Ticks + ticks);
        }


        public string DeviceVersion =>
            Build.Manufacturer + " " + Build.Model + " (" + Device.RuntimePlatform + " " + Build.VERSION.Release +
            " - " + Build.VERSION.Sdk + ")";


        /// <summary>
        /// The second check is always false, so this rests on Play services alone.
        /// </summary>
        public bool IsMapAvailable => IsGooglePlaySercicesAvailable || IsBaiduServicesAvailable;


        public bool IsGooglePlaySercicesAvailable =>
            GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) ==
            ConnectionResult.Success;


        public bool IsBaiduServicesAvailable => false;


        public string PlatformStoreAddress => "https://play.google.com/store/apps/details?id=mobile.caltevia.manager";
    }
}

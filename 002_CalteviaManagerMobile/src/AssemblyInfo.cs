using System.Reflection;
using System.Runtime.InteropServices;
using Android.App;
using Android.OS;

[assembly: AssemblyTitle("Caltevia.Maintenance.Mobile.Android")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Caltevia Oy")]
[assembly: AssemblyProduct("Caltevia.Maintenance.Mobile.Android")]
[assembly: AssemblyCopyright("Copyright (c) Caltevia Oy 2020")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: UsesPermission(Android.Manifest.Permission.Internet)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessNetworkState)]
[assembly: UsesPermission(Android.Manifest.Permission.ReadExternalStorage)]
[assembly: UsesPermission(Android.Manifest.Permission.WriteExternalStorage)]
[assembly: UsesPermission(Android.Manifest.Permission.Camera)]
[assembly: UsesPermission("com.htc.launcher.permission.READ_SETTINGS", ProtectionLevel = Protection.Normal)]
[assembly: UsesPermission("com.sec.android.provider.badge.permission.READ", ProtectionLevel = Protection.Normal)]
[assembly: UsesPermission("com.sec.android.provider.badge.permission.WRITE", ProtectionLevel = Protection.Normal)]
[assembly: UsesPermission("android.permission.READ_APP_BADGE", ProtectionLevel = Protection.Normal)]

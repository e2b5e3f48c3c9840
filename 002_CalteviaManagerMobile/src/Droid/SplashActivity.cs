/*
 * Shows a splash layout with a visible progress bar, then starts MainActivity once resumed.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Caltevia.Manager.Mobile.Droid
{
    /// <summary>
    /// NoHistory drops this activity from the back stack, so Back from MainActivity does not return
    /// to the splash.
    /// </summary>
    [Activity(Name = "mobile.caltevia.manager.SplashActivity", Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SplashScreen);
            var splashBar = (ProgressBar)FindViewById(Resource.Id.splashProgressBar);
            splashBar.Visibility = Android.Views.ViewStates.Visible;
        }

        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
        }
    }
}

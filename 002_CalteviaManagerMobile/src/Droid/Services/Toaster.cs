/*
 * Shows a long Android toast with the given message on the current main activity.
 */
using Android.Widget;
using Caltevia.Manager.Mobile.Forms.Services;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class Toaster: IToast
    {
        public void ShowToast(string message)
        {
            Toast.MakeText(MainActivity.CurrentActivity, message, ToastLength.Long).Show();
        }
    }
}

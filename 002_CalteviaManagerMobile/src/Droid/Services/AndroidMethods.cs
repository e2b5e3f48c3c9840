/*
 * Ends the app by killing its own process at once, with no normal shutdown.
 */
using Android.OS;
using Caltevia.Manager.Mobile.Forms.Services;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class AndroidMethods : IAndroidMethods
    {
        public void CloseApp()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}

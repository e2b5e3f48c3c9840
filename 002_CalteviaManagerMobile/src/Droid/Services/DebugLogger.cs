/*
 * Writes debug messages to the Android log under the main activity's TAG.
 */
using Android.Util;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class DebugLogger : IDebugLogger
    {
        public void Log(string message)
        {
            Android.Util.Log.Debug(MainActivity.TAG, message);
        }
    }
}

// Stand-in for Xamarin.Essentials' MainThread: hands the action to Xamarin.Forms' main thread when the
// host has set Forms up, else runs it at once.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.PlatformServices != null)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }
}

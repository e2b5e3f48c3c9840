// Stand-in for Xamarin.Essentials' DeviceDisplay (a device): the display never turns by itself, so its
// change event is raised only when the host calls SendMainDisplayInfoChanged.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        public static void SendMainDisplayInfoChanged() => MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs());
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
    }
}

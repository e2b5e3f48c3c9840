// Stand-in for Xamarin.Essentials' DeviceDisplay (a device): the display never turns by itself, so its
// change event is never raised and keeps no handler.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
    }
}

// Stand-in for Xamarin.Forms.GoogleMaps' Map (package not served): a plain view that keeps its pins;
// nothing is drawn, so moving to a region changes nothing.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public MapType MapType { get; set; }

        public bool MyLocationEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
        }

        /// <summary>What a tap on a pin's info window does: the host calls it in place of the user.</summary>
        public void SendInfoWindowClicked(Pin pin)
        {
            if (!Pins.Contains(pin))
                throw new ArgumentException("The pin is not on this map", nameof(pin));
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }
    }

    public class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }

        public bool ZoomControlsEnabled { get; set; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public enum MapType
    {
        Street
    }
}

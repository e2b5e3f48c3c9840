// Stand-in for Xamarin.Forms.GoogleMaps' Pin and PinType (package not served).
namespace Xamarin.Forms.GoogleMaps
{
    public class Pin
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        /// <summary>Any object the caller hangs on the pin.</summary>
        public object Tag { get; set; }

        public PinType Type { get; set; }
    }

    public enum PinType
    {
        Place
    }
}

// Stand-in for Xamarin.Forms.GoogleMaps' Position, Distance and MapSpan (package not served).
namespace Xamarin.Forms.GoogleMaps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>A length; the stand-in draws no map, so it keeps nothing of it.</summary>
    public readonly struct Distance
    {
        public static Distance FromKilometers(double kilometers) => new Distance();
    }

    /// <summary>A region of the map; the stand-in draws no map, so it keeps nothing of it.</summary>
    public class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan();
    }
}

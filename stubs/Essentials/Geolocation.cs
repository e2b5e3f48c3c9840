// Stand-in for Xamarin.Essentials' Geolocation (a device): the position comes from the host setting
// CALTEVIA_LOCATION ("latitude,longitude", invariant culture); without it there is no location (null).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Read());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Read());

        static Location Read()
        {
            var parts = Environment.GetEnvironmentVariable("CALTEVIA_LOCATION")?.Split(',');
            if (parts?.Length != 2)
                return null;
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>The stand-in answers at once with the one position it has, whatever is asked.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    // Values as the package's, since the app is compiled against it.
    public enum GeolocationAccuracy
    {
        Best = 5
    }
}

/*
 * Converts a Xamarin.Essentials Location into Google Maps types: a Position from its latitude and
 * longitude, and a MapSpan centred there with a radius in kilometres.
 */
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class GeolocatorExtensions
    {
        public static Position ToGMapPosition(this Location location)
        {
            return new Position(location.Latitude, location.Longitude);
        }

        public static MapSpan ToGMapSpan(this Location location, double radiusInKilometers)
        {
            return MapSpan.FromCenterAndRadius(location.ToGMapPosition(), Distance.FromKilometers(radiusInKilometers));
        }
    }
}

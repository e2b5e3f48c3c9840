/*
 * Holds the Android push sender identifiers and Raygun API key as static settings.
 */
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Droid
{
    sealed class Configuration
    {
        public static string[] SenderIds = new[]
        {
            "YOUR_FCM_SENDER_ID"
        };

        public const string RaygunApiKey = "YOUR_RAYGUN_API_KEY";
    }
}

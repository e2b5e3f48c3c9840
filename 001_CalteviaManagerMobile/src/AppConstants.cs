/*
 * Holds the application name as one compile-time string constant.
 */
using Akavache;
using Newtonsoft.Json;
using Splat;
using static Splat.Locator;

namespace Caltevia.Manager.Mobile
{
    public static class AppConstants
    {
        public const string APPLICATIONNAME = "CalteviaManager";
    }
}

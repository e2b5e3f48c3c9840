/*
 * Looks up localized strings for the culture given at construction, from the resource set embedded
 * in this assembly.
 */
namespace Caltevia.Manager.Mobile.Localization
{
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    public class Resources
    {
        private readonly CultureInfo ci;

        private const string ResourceId = "Caltevia.Manager.Mobile.Localization.resources";

        public Resources(CultureInfo culture)
        {
            ci = culture;
        }

        public string GetText(string key)
        {
            // Null lookups return a placeholder naming the key instead of null.
            return new ResourceManager(ResourceId, typeof(Resources).GetTypeInfo().Assembly).GetString(key, ci) ??
                   "[Missing resourcekey: " + key + "]";
        }
    }
}

/*
 * Holds the app's supported cultures as settable static properties and lists them in a fixed
 * order. AllCultures reads the properties each time it is called, so reassigning a property (for
 * example EnglishCulture to en-US) changes the matching entry in later lists. The list order is
 * set in AllCultures, not by the order of the property declarations.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Caltevia.Manager.Mobile.Localization
{
    public static class SupportedCultures
    {
        public static List<CultureInfo> AllCultures()
        {
            // A new list is built per call, so callers can add or remove entries without affecting
            // other callers or the properties.
            return new List<CultureInfo>() {
                FinnishCulture,
                EnglishCulture,
                SwedishCulture,
                RussianCulture,
                ChineseCulture,
                LithuanianCulture,
                DanishCulture,
                EstonianCulture,
                GermanCulture,
                SwedishFinlandCulture,
                LatvianCulture
            };
        }

        public static CultureInfo FinnishCulture { get; set; } = new CultureInfo("fi-FI");

        public static CultureInfo EnglishCulture { get; set; } = new CultureInfo("en-GB");

        public static CultureInfo SwedishCulture { get; set; } = new CultureInfo("sv-SE");

        /// <summary>
        /// Swedish as used in Finland is kept separate from sv-SE, and AllCultures lists it after
        /// German rather than next to SwedishCulture.
        /// </summary>
        public static CultureInfo SwedishFinlandCulture { get; set; } = new CultureInfo("sv-FI");

        public static CultureInfo RussianCulture { get; set; } = new CultureInfo("ru-RU");

        public static CultureInfo ChineseCulture { get; set; } = new CultureInfo("zh-CN");

        public static CultureInfo LithuanianCulture { get; set; } = new CultureInfo("lt-LT");

        public static CultureInfo DanishCulture { get; set; } = new CultureInfo("da-DK");

        public static CultureInfo EstonianCulture { get; set; } = new CultureInfo("et-EE");

        public static CultureInfo GermanCulture { get; set; } = new CultureInfo("de-DE");

        public static CultureInfo LatvianCulture { get; set; } = new CultureInfo("lv-LV");
    }
}

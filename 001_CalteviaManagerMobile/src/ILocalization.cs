/*
 * Exposes a localized resource set and a culture, both read-only.
 */
using System.Globalization;
using Caltevia.Manager.Mobile.Localization;

namespace Caltevia.Manager.Mobile
{
    public interface ILocalization
    {
        Resources LocalizedResources { get; }
        CultureInfo Culture { get; }
    }
}

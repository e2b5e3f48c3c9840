using System.Globalization;
using Caltevia.Manager.Mobile.Localization;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    /// <summary>
    /// The app's translations and culture, read anew on each use so a language change is seen.
    /// </summary>
    public class FormsAppLocalization : ILocalization
    {
        public Localization.Resources LocalizedResources => App.CurrentApp.Translations;

        public CultureInfo Culture => App.CurrentApp.SelectedCulture;
    }
}

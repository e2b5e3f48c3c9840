using System;
using Caltevia.Manager.Mobile.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// Looks a text up by key in the app's translations for the selected culture.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        protected readonly Localization.Resources resources = App.CurrentApp.Translations;

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
                return string.Empty;

            return resources.GetText(Text);
        }
    }
}

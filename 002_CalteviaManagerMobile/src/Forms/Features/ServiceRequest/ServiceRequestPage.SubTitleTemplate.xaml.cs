/*
 * Supplies the page's subtitle item template, which shows each item as a Label bound to the item
 * itself and styled through a key looked up first in the page's resources, then in the
 * application's.
 */
#pragma warning disable RECS0108 // Warns about static fields in generic types
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Localization;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Caltevia.Manager.Mobile.Forms.Controls.ExtendedPicker;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public partial class ServiceRequestPage : CalteviaContentPage
    {
        private const string SubTitleMultilineStyleKey = "PageSubTitleBarMultilineLabel";

        private DataTemplate CreateSubTitleItemTemplate()
        {
            // The factory runs once per item created, so each label repeats the style lookup.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Style = FindStyle(SubTitleMultilineStyleKey)
                };
                // Binding to "." uses the whole item as the text source, not one of its
                // properties.
                label.SetBinding(Label.TextProperty, ".");
                return label;
            });
        }

        private Style FindStyle(string key)
        {
            // A page entry wins over an application one, and a page entry that is not a Style
            // yields null without falling back.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return pageValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            // With no match, the label keeps its default look.
            return null;
        }
    }
}

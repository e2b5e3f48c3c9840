using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A tab of a TabButtonSet; the set marks the selected one.
    /// </summary>
    public class TabButton : Button
    {
        public TabButton()
        {
            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            SetSelected(false);
        }

        internal void SetSelected(bool selected)
        {
            TextColor = selected ? CalteviaMobileTheme.PrimaryColor : CalteviaMobileTheme.TextColor;
            FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}

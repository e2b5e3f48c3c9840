using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The navigation panel at the foot of the main pages.
    /// </summary>
    public class MainNavigationPanel : ContentView
    {
        /// <summary>
        /// Takes the background the page gives its controls, so the panel matches the page's bar.
        /// </summary>
        public void UpdateStyle(CalteviaContentPage page)
        {
            BackgroundColor = page.GetControlBackgroundColor();
        }
    }
}

// Stand-in for Rg.Plugins.Popup's PopupPage (package not served): a page shown over the current one
// by PopupNavigation.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage
    {
        /// <summary>Kept as set in XAML; the stand-in shows popups without animating them.</summary>
        public IPopupAnimation Animation { get; set; }

        /// <summary>Called once the popup is shown.</summary>
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        internal Task SendAppearingAnimationEnd() => OnAppearingAnimationEndAsync();
    }
}

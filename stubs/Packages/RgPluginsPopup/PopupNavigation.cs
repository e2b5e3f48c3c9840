// Stand-in for Rg.Plugins.Popup's IPopupNavigation and PopupNavigation (package not served): keeps
// the popup stack and shows each popup as a modal page over the app's main page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        class PopupNavigationImpl : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

            static INavigation Navigation =>
                Application.Current?.MainPage?.Navigation ?? throw new InvalidOperationException("PopupNavigation: there is no main page to show a popup over");

            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("PopupNavigation: the popup is already shown");
                stack.Add(page);
                await Navigation.PushModalAsync(page, animate);
                await page.SendAppearingAnimationEnd();
            }

            public async Task PopAsync(bool animate = true)
            {
                var page = stack.LastOrDefault() ?? throw new IndexOutOfRangeException("PopupNavigation: there is no popup to pop");
                stack.Remove(page);
                // Popups lie above any modal page pushed before them, so the top modal page is this one.
                if (Navigation.ModalStack.LastOrDefault() == page)
                    await Navigation.PopModalAsync(animate);
            }
        }
    }
}

/*
 * Pops the top Rg.Plugins popup only when the popup stack has entries; with an empty stack it
 * returns an already completed task without calling PopAsync.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class PopupExtensions
    {
        public static Task SafePopAsync(this IPopupNavigation popupNavigation, bool animate = true)
        {
            if (popupNavigation.PopupStack.Count > 0)
            {
                return popupNavigation.PopAsync(animate);
            }

            return Task.CompletedTask;
        }
    }
}

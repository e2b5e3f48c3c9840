/*
 * Contract for pages exposing a settable navigation bar background colour.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Pages.Shared
{
    public interface IHaveVirtualNavigationBar
    {
        Color NavigationBarBackgroundColor { get; set; }
    }
}

// Stand-in for Rg.Plugins.Popup's Extensions namespace (package not served): several files import it,
// but none calls anything in it, so it holds no member.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}

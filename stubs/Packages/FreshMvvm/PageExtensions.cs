// Stand-in for FreshMvvm's page extension GetModel (package not served).
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class PageExtensions
    {
        /// <summary>The page model bound to the page, or null.</summary>
        public static FreshBasePageModel GetModel(this Page page) => page.BindingContext as FreshBasePageModel;
    }
}

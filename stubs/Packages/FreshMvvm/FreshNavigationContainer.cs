// Stand-in for FreshMvvm's FreshNavigationContainer (package not served): the NavigationPage that
// holds a page stack; its pages' models push and pop through it.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page rootPage) : base(rootPage)
        {
            // The root page's model navigates through this container.
            if (rootPage.BindingContext is FreshBasePageModel { CoreMethods: PageModelCoreMethods methods })
                methods.Container = this;
        }
    }
}

// Stand-in for FreshMvvm's FreshNavigationContainer (package not served): the NavigationPage that
// holds the app's page stack.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page rootPage) : base(rootPage)
        {
        }
    }
}

// Stand-in for FreshMvvm's PageModelCoreMethods (package not served): pushes and pops through the
// navigation container the page was put in, as FreshMvvm does (so a page model whose page is off
// the stack still navigates), and alerts on the page model's own page.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page page;
        readonly FreshBasePageModel pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            this.page = page;
            this.pageModel = pageModel;
        }

        /// <summary>The container the page was put in: the app's, or the one of a modal push.</summary>
        internal NavigationPage Container { get; set; }

        INavigation Navigation => (Container ?? page).Navigation;

        public Task DisplayAlert(string title, string message, string cancel) => page.DisplayAlert(title, message, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            page.DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            page.DisplayActionSheet(title, cancel, destruction, buttons);

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel => PushPageModel<T>(null, false, animate);

        public Task PushPageModel<T>(object data, bool isModal = false, bool animate = true, bool includeBubbling = false) where T : FreshBasePageModel =>
            Push(FreshIOC.Container.Resolve<T>(), data, isModal, animate);

        public Task PushPageModel(FreshBasePageModel model) => Push(model, null, false, true);

        async Task Push(FreshBasePageModel model, object data, bool isModal, bool animate)
        {
            model.PreviousPageModel = pageModel;
            var newPage = FreshPageModelResolver.ResolvePageModel(data, model);
            if (isModal)
                // A modal page gets its own navigation bar and stack.
                await Navigation.PushModalAsync(new FreshNavigationContainer(newPage), animate);
            else
            {
                ((PageModelCoreMethods)model.CoreMethods).Container = Container;
                await Navigation.PushAsync(newPage, animate);
            }
        }

        public Task PopPageModel(bool animate = true) => PopPageModel(false, animate);

        public Task PopPageModel(bool modal, bool animate) =>
            modal ? Navigation.PopModalAsync(animate) : Navigation.PopAsync(animate);

        public Task PopToRoot(bool animate) => Navigation.PopToRootAsync(animate);
    }
}

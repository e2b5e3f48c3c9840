// Stand-in for FreshMvvm's IPageModelCoreMethods (package not served): the navigation and alerts a
// page model asks for, as the callers call them.
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;

        /// <param name="includeBubbling">Passed by some callers; the push is the same either way.</param>
        Task PushPageModel<T>(object data, bool isModal = false, bool animate = true, bool includeBubbling = false) where T : FreshBasePageModel;

        /// <summary>Pushes the given page model (Init gets no data).</summary>
        Task PushPageModel(FreshBasePageModel pageModel);

        Task PopPageModel(bool animate = true);

        Task PopPageModel(bool modal, bool animate);

        Task PopToRoot(bool animate);
    }
}

using Caltevia.Manager.Mobile.Forms.Framework.FreshMVVM;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFavoritesPage : CalteviaContentPage
    {
    }
}

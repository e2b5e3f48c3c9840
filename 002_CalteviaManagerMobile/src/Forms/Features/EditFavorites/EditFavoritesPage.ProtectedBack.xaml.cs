/*
 * Clears list selection after every tap, and on a protected back press while the bound favorites
 * view model is editing, swaps the list's item template and returns false instead of true.
 */
using Caltevia.Manager.Mobile.Forms.Helpers;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.ViewModels.Favorites;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFavoritesPage : CalteviaContentPage
    {
        public EditFavoritesPage()
        {
            InitializeComponent();

            // Resetting SelectedItem raises ItemSelected again with null, which this handler
            // simply clears again.
            ListView.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
        }

        public override bool ProtectedBackAction()
        {
            // The cast throws if BindingContext is not a FavoritesViewModel.
            if (((FavoritesViewModel)BindingContext).IsEditing)
            {
                ListView.ItemTemplate = TemplateHelper.GetPageStatusFavoritesTemplateSelector(false, true);
                return false;
            }

            return true;
        }
    }
}

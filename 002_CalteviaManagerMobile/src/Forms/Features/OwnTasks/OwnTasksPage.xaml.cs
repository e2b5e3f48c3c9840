/*
 * Code-behind for the own-tasks page: it hides the back button, clears list selections as they
 * happen, and wires the floating button to the model's OpenFilterMenu command.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.OwnTasks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnTasksPage : CalteviaContentPage
    {
        public OwnTasksPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            // Resetting to null keeps a tapped item from staying selected.
            taskList.SelectionChanged += (sender, e) => ((CollectionView)sender).SelectedItem = null;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            var model = BindingContext as OwnTasksPageModel;

            // The model is captured when the parent is set, so a later BindingContext is not seen;
            // a non-OwnTasksPageModel context makes the click do nothing.
            fabBtn.Clicked = (o, args) => { model?.OpenFilterMenu.Execute(null); };
        }
    }
}

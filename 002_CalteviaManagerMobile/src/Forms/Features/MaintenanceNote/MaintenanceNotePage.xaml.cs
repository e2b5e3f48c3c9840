/*
 * Code-behind for a maintenance note page that keeps a reference to its bound page model, shows or
 * hides a floating button as the model's StateChangeAllowed value changes, runs the model's
 * change-state command when that button is clicked, and opens the service area picker by focusing
 * it.
 */
using Caltevia.Manager.Mobile.Core;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceNotePage : Pages.Shared.CalteviaContentPage
    {
        private MaintenanceNotePageModel model;

        public MaintenanceNotePage()
        {
            BindingContextChanged += (sender, args) =>
            {
                // The model is re-read on every binding context change, and a context of any other
                // type leaves it null.
                model = BindingContext as MaintenanceNotePageModel; 
            };

            InitializeComponent();
            
            fabBtn.Clicked = (o, args) =>
            {
                model.StartChangeStateAction.Execute(null);
            };
        }
        

        protected override void OnParentSet()
        {
            base.OnParentSet();
            model = BindingContext as MaintenanceNotePageModel; 
            // Removing before adding keeps repeated parent changes from attaching the handler
            // twice.
            model.PropertyChanged -= ToggleFabVisibility;
            model.PropertyChanged += ToggleFabVisibility;
        }

        void ToggleFabVisibility(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(MaintenanceNotePageModel.StateChangeAllowed):
                    // A null model hides the button.
                    fabBtn.IsVisible = model?.StateChangeAllowed ?? false;
                    break;
            }
        }

        /// <summary>
        /// Focus is posted to the main thread instead of being called inline.
        /// </summary>
        void BtnOpenServiceAreaPicker_OnClicked(object sender, System.EventArgs e) => Device.BeginInvokeOnMainThread(() => serviceAreaPicker.Focus());
    }
}

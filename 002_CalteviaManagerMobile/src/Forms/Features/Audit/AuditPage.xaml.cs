/*
 * Wires the page's floating button to its bound AuditPageModel, so taps open the status menu and
 * the button's visibility follows IsFabVisible.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    using System.ComponentModel;
    using Xamarin.Essentials;

    public partial class AuditPage
    {
        private AuditPageModel model;

        public AuditPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            model = BindingContext as AuditPageModel;

            fabBtn.Clicked = (o, args) =>
            {
                model.OpenChangeStatusMenu.Execute(null);
            };

            // Removing before adding keeps repeated OnParentSet calls from attaching the handler
            // twice to one model.
            model.PropertyChanged -= ToggleFabVisibility;
            model.PropertyChanged += ToggleFabVisibility;
        }

        private void ToggleFabVisibility(object sender, PropertyChangedEventArgs args)
        {
            // Only IsFabVisible changes matter, and the update is queued on the main thread
            // whichever thread raised the event.
            if (args.PropertyName == nameof(model.IsFabVisible))
                MainThread.BeginInvokeOnMainThread(() => fabBtn.IsVisible = model.IsFabVisible);
        }
    }
}

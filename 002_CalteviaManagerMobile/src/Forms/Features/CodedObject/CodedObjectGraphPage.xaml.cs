using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodedObjectGraphPage : CalteviaContentPage
    {
        public CodedObjectGraphPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also runs when the page is detached, so these steps run again then; only an attach
        /// records the view.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            codedObjectNavigation.SelectedIndex = 4;
            // Null when the binding context is not a CodedObjectPageModel, so the panel gets no
            // object.
            codedObjectNavigation.CodedObject = (this.BindingContext as CodedObjectPageModel)?.CodedObject;

            if (Parent != null)
                App.CurrentApp.LastVisitedView = CodedObjectView.Graphs;
        }
    }
}

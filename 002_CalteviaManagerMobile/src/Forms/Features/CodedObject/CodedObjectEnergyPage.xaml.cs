/*
 * Page code-behind that, whenever its parent changes, points its navigation control at the second
 * entry and the page model's coded object, and records Energy as the last view while attached.
 */
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Forms.Controls;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public partial class CodedObjectEnergyPage : Pages.Shared.CalteviaContentPage
    {
        public CodedObjectEnergyPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            codedObjectNavigation.SelectedIndex = 1;
            // Yields null when the binding context is not a CodedObjectPageModel.
            codedObjectNavigation.CodedObject = (BindingContext as CodedObjectPageModel)?.CodedObject;
            if (Parent != null)
                App.CurrentApp.LastVisitedView = CodedObjectView.Energy;
        }
    }
}

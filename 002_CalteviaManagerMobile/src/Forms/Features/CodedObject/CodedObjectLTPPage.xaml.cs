/*
 * On each parent change, refreshes the navigation control from the bound coded object, records
 * long-term planning as the last view, and points the floating button at the filter-menu command.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Caltevia.Manager.Mobile.Forms.Controls;
    using Caltevia.Manager.Mobile.Forms.Pages.Shared;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodedObjectLTPPage : CalteviaContentPage
    {
        public CodedObjectLTPPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            codedObjectNavigation.SelectedIndex = 3;
            codedObjectNavigation.CodedObject = (BindingContext as CodedObjectPageModel)?.CodedObject;
            // OnParentSet also runs on detach, so the last view is recorded only while attached.
            if (Parent != null)
                App.CurrentApp.LastVisitedView = CodedObjectView.LongtermPlanning;

            CodedObjectLTPPageModel model = BindingContext as CodedObjectLTPPageModel;
            // Assignment replaces any earlier handler, so repeated parent changes leave one.
            fabBtn.Clicked = (o, args) =>
            {
                model.OpenFilterMenu.Execute(null);
            };
        }
    }
}

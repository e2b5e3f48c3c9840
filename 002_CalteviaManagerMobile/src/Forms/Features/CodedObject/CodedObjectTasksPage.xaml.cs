/*
 * Once the page gets a parent, it reads its model from the binding context, syncs the navigation
 * control and records this view as last visited.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Core;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public partial class CodedObjectTasksPage : CalteviaContentPage
    {
        CodedObjectTasksPageModel model;
        public CodedObjectTasksPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            model = BindingContext as CodedObjectTasksPageModel;

            codedObjectNavigation.SelectedIndex = 0;
            codedObjectNavigation.CodedObject = model?.CodedObject;
            // OnParentSet also runs on removal, when Parent is null, so the visit is recorded only
            // on attach.
            if (Parent != null)
                App.CurrentApp.LastVisitedView = CodedObjectView.Tasks;

            // Assignment replaces any earlier handler, so repeated parent changes don't stack
            // handlers.
            fabBtn.Clicked = (o, args) =>
            {
                model.OpenFilterMenu.Execute(null);
            };
        }
    }
}

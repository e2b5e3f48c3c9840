/*
 * Sets up the audit page's navigation control, last-visited record and floating button each time
 * its parent changes.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Controls;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public partial class CodedObjectAuditPage
    {
        public CodedObjectAuditPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            codedObjectNavigation.SelectedIndex = 2;
            codedObjectNavigation.CodedObject = (BindingContext as CodedObjectPageModel)?.CodedObject;
            // OnParentSet also runs on detach, when Parent is null, so only attaching records
            // Audit as last visited.
            if (Parent != null)
                App.CurrentApp.LastVisitedView = CodedObjectView.Audit;

            var model = BindingContext as CodedObjectAuditPageModel;

            // Plain assignment replaces any earlier handler, so repeated parenting doesn't stack
            // clicks.
            fabBtn.Clicked = (object o, EventArgs args) => model.OpenFilterMenu.Execute(null);
        }
    }
}

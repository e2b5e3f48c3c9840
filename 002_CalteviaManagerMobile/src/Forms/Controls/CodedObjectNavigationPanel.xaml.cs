/*
 * A tab strip for one coded object: assigning CodedObject stores it and recomputes which tabs are
 * visible from that object's allowed processes. Each tab's click handler asks
 * CodedObjectViewNavigation to open the matching view for the current object, without animation.
 * SelectedIndex passes straight through to the buttons control.
 */
using System;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public partial class CodedObjectNavigationPanel : StackLayout
    {
        private Features.ObjectSelection.CodedObjectVM codedObject;

        public CodedObjectNavigationPanel()
        {
            InitializeComponent();
        }

        public Features.ObjectSelection.CodedObjectVM CodedObject {
            get { return codedObject; }
            set
            {
                // The field must be stored before UpdateTabs runs, because UpdateTabs reads it
                // rather than the incoming value.
                codedObject = value;
                UpdateTabs();
            }
        }

        private void UpdateTabs()
        {
            // A null object or null AllowedProcesses both fall back to an empty array, so the
            // access checks below never receive null.
            var allowedProcesses = codedObject?.AllowedProcesses ?? new Model.Process[0];

            // Show tabs on which user has access to
            tabAudit.IsVisible = CodedObjectViewNavigation.CanAccessView(CodedObjectView.Audit, allowedProcesses);
            tabLongterm.IsVisible = CodedObjectViewNavigation.CanAccessView(CodedObjectView.LongtermPlanning, allowedProcesses);
            tabEnergy.IsVisible = CodedObjectViewNavigation.CanAccessView(CodedObjectView.Energy, allowedProcesses);
            tabGraphs.IsVisible = CodedObjectViewNavigation.CanAccessView(CodedObjectView.Graphs, allowedProcesses);
        }

        public int SelectedIndex {
            get { return buttons.SelectedIndex; }
            // No range check happens here; the value is handed to the buttons control as is.
            set { buttons.SelectedIndex = value; }
        }

        private void TabTasks_OnClicked(object sender, EventArgs e)
        {
            CodedObjectViewNavigation.NavigateToView(CodedObjectView.Tasks, CodedObject, animate: false);
        }

        private void TabEnergy_OnClicked(object sender, EventArgs e)
        {
            CodedObjectViewNavigation.NavigateToView(CodedObjectView.Energy, CodedObject, animate: false);
        }

        private void TabAudit_OnClicked(object sender, EventArgs e)
        {
            CodedObjectViewNavigation.NavigateToView(CodedObjectView.Audit, CodedObject, animate: false);
        }

        private void TabLongterm_OnClicked(object sender, EventArgs e)
        {
            CodedObjectViewNavigation.NavigateToView(CodedObjectView.LongtermPlanning, CodedObject, animate: false);
        }

        private void TabGraphs_OnClicked(object sender, EventArgs e)
        {
            CodedObjectViewNavigation.NavigateToView(CodedObjectView.Graphs, CodedObject, animate: false);
        }
    }
}

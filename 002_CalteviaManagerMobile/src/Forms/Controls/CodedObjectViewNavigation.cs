/*
 * Decides which detail views of a coded object the user may open, based on the object's allowed
 * processes, and pushes the page model for the chosen view. NavigateToViewIfAllowed checks
 * CanAccessView against codedObject.AllowedProcesses and sends the user to the Tasks view when
 * access is denied. NavigateToView maps each view to a page model and pushes it through
 * App.CurrentApp.CoreMethods, passing the coded object along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public class CodedObjectViewNavigation
    {       

        /// <summary>
        /// Tasks needs no process. Every other listed view needs at least one matching entry in
        /// allowedProcesses.
        /// </summary>
        public static bool CanAccessView(CodedObjectView view, IEnumerable<Process> allowedProcesses)
        {
            switch (view)
            {
                case CodedObjectView.Tasks:
                    return true;
                case CodedObjectView.Energy:
                    return allowedProcesses.Any(p => p == Process.Energy);
                case CodedObjectView.Audit:
                    return allowedProcesses.Any(p => p == Process.Audits);
                case CodedObjectView.LongtermPlanning:
                    return allowedProcesses.Any(p => p == Process.LongtermPlanning);
                case CodedObjectView.Graphs:
                    // Graphs accepts any of three processes. For example, an object allowing only
                    // AlarmsAndEvents can open Graphs but not LongtermPlanning.
                    return allowedProcesses.Any(p => p == Process.LongtermPlanning || p == Process.AlarmsAndEvents || p == Process.ConsumptionMonitoring);
            }

            // Any view value not handled above is denied.
            return false;
        }

        public static Task NavigateToViewIfAllowed(CodedObjectView view, CodedObjectVM codedObject, bool animate = false)
        {
            if (CanAccessView(view, codedObject.AllowedProcesses))
            {
                return NavigateToView(view, codedObject, animate);
            }
            // The fallback always succeeds, because CanAccessView grants Tasks unconditionally.
            return NavigateToView(CodedObjectView.Tasks, codedObject, animate);
        }

        public static Task NavigateToView(CodedObjectView view, CodedObjectVM codedObject, bool animate = false)
        {
            switch (view)
            {
                case CodedObjectView.Tasks:
                    return App.CurrentApp.CoreMethods.PushPageModel<CodedObjectTasksPageModel>(codedObject, false, animate);
                case CodedObjectView.Energy:
                    return App.CurrentApp.CoreMethods.PushPageModel<CodedObjectEnergyPageModel>(codedObject, false, animate);
                case CodedObjectView.Audit:
                    return App.CurrentApp.CoreMethods.PushPageModel<CodedObjectAuditPageModel>(codedObject, false, animate);
                case CodedObjectView.LongtermPlanning:
                    return App.CurrentApp.CoreMethods.PushPageModel<CodedObjectLTPPageModel>(codedObject, false, animate);
                case CodedObjectView.Graphs:
                    return App.CurrentApp.CoreMethods.PushPageModel<CodedObjectGraphPageModel>(codedObject, false, animate);
            }

            // NavigateToViewIfAllowed never reaches this throw, since unhandled views fail
            // CanAccessView and are redirected to Tasks.
            throw new ArgumentException("Invalid view", nameof(view));
        }
    }
}

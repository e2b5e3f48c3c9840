/*
 * A view-model for one coded object, either a facility or a building, shown as a node in a
 * hierarchical list. FromCodedObject builds it from a model object and the portfolio it was loaded
 * for, and fills in the id, customer, name, coordinates and allowed processes. Bindable setters
 * raise change notifications. The constructor also subscribes the object to its own
 * PropertyChanged, so that a change to the inherited IsOpen also re-raises the two facility-status
 * properties. Tapping the node hands this object to CodedObjectViewNavigation along with the app's
 * last visited view.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Model;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class CodedObjectVM : HierarchicalItemVM, INotificationTarget
    {
        public long Id { get; set; }
        public CodedObjectVMType Type { get; set; }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        string name;

        public Guid CustomerId { get; set; }
        /// <summary>
        /// Each item is expected to be a CodedObjectVM, because Children casts every item and
        /// throws InvalidCastException on any other node type.
        /// </summary>
        public override BindableCollection<HierarchicalNodeVM> Items { get; } = new BindableCollection<HierarchicalNodeVM>();

        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        /// <summary>
        /// How many service requests are open (being worked on) for this object, 0 if unknown
        /// </summary>
        public int OpenServiceRequestCount
        {
            get { return openServiceRequestCount; }
            set
            {
                var oldCount = this.openServiceRequestCount;
                this.openServiceRequestCount = value;
                RaisePropertyChanged(nameof(OpenServiceRequestCount));

                // HasOpenServiceRequests is only re-announced when the count crosses zero. For
                // example, 0→3 and 5→0 raise it, but 3→5 does not, because the derived value stays
                // true.
                if ((oldCount == 0 && value != 0) || (oldCount != 0 && value == 0))
                    RaisePropertyChanged(nameof(HasOpenServiceRequests));
            }
        }
        int openServiceRequestCount;

        /// <summary>
        /// Whether there are open service requests (being worked on) for this object
        /// </summary>
        public bool HasOpenServiceRequests => OpenServiceRequestCount > 0;

        public bool MeterReadingNeeded
        {
            get { return meterReadingNeeded; }
            set
            {
                this.meterReadingNeeded = value;
                RaisePropertyChanged(nameof(MeterReadingNeeded));
            }
        }
        bool meterReadingNeeded;

        public bool MeterReadingLate
        {
            get { return meterReadingLate; }
            set
            {
                this.meterReadingLate = value;
                RaisePropertyChanged(nameof(MeterReadingLate));
            }
        }
        bool meterReadingLate;

        // Read back with the recently viewed objects, so that they open before the counts load.
        [Newtonsoft.Json.JsonProperty]
        public Process[] AllowedProcesses { get; private set; }

        public bool IsOpenFacility => Type == CodedObjectVMType.Facility && IsOpen;
        public bool IsClosedFacility => Type == CodedObjectVMType.Facility && !IsOpen;

        public bool IsBuilding => Type == CodedObjectVMType.Building;
        public bool IsFacility => Type == CodedObjectVMType.Facility;

        /// <summary>
        /// This is a lazy cast over Items, re-evaluated on each enumeration.
        /// </summary>
        public IEnumerable<CodedObjectVM> Children => Items.Cast<CodedObjectVM>();

        bool INotificationTarget.FromNotification { get; set; }

        public CodedObjectVM()
        {
            // Listening to its own PropertyChanged lets the derived facility flags follow IsOpen,
            // which is raised by the base class.
            this.PropertyChanged += OnPropertyChanged;
        }

        public static CodedObjectVM FromCodedObject(Model.CodedObject child, PortfolioVM portfolio)
        {
            // Any model type other than Facility becomes a Building. AllowedProcesses here is the
            // portfolio's own array reference, not a copy.
            return new CodedObjectVM
            {
                Id = child.ObjectId,
                Type = child.Type == Model.CodedObjectTypes.Facility ? CodedObjectVMType.Facility : CodedObjectVMType.Building,
                CustomerId = child.CustomerId,
                Name = child.Name,
                Latitude = child.Latitude,
                Longitude = child.Longitude,
                CoreMethods = App.CurrentApp.CoreMethods,
                AllowedProcesses = portfolio.AllowedProcesses
            };
        }

        /// <summary>
        /// Updates allowed processes, note that current MRU processes are not updated!
        /// </summary>
        public void UpdateAllowedProcesses(PortfolioVM portfolio)
        {
            // MRU portfolios are rejected and leave AllowedProcesses unchanged.
            if (portfolio.PortfolioType == PortfolioType.MostRecentlyUsedObjects)
                throw new System.InvalidOperationException("Cannot updated allowed processes from MRU portfolio!");

            // The copy gives this object its own array, so later replacements inside the
            // portfolio's array do not show up here.
            var processes = new Process[portfolio.AllowedProcesses.Length];
            Array.Copy(portfolio.AllowedProcesses, processes, processes.Length);
            AllowedProcesses = processes;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // IsOpenFacility and IsClosedFacility depend on both Type and IsOpen. Only IsOpen
            // changes are forwarded, because Type raises no notification.
            if (args.PropertyName == nameof(IsOpen))
            {
                RaisePropertyChanged(nameof(IsOpenFacility));
                RaisePropertyChanged(nameof(IsClosedFacility));
            }
        }

        public override Task Tapped()
        {
            return CodedObjectViewNavigation.NavigateToViewIfAllowed(App.CurrentApp.LastVisitedView, this, true);
        }
    }
}

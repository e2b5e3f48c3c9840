/*
 * Backs a coded object's energy page: it loads the object's meters from the repository, maps them
 * to EnergyMeterVM items and fills Meters, or sets NoMetersFound when there are none. Loading runs
 * on a pull-to-refresh (forced), when the view appears with dirty data, and when an
 * offline-operations message reports updated meter readings for this object. That message
 * subscription exists only between ViewIsAppearingAsync and ViewIsDisappearing. MeterReadingVM
 * carries one history row with display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    /// <summary>
    /// Coded Object energy page model
    /// </summary>
    public class CodedObjectEnergyPageModel : CodedObjectPageModel
    {
        /// <summary>
        /// Backing field for NoMetersFound, set on every load.
        /// </summary>
        private bool noMetersFound;

        /// <summary>
        /// Energy meters of the coded object
        /// </summary>
        public BindableCollection<EnergyMeterVM> Meters { get; } = new BindableCollection<EnergyMeterVM>();

        /// <summary>
        /// Establishes a new instance of the Coded Object Page Model with the provided Local Repository for data
        /// </summary>
        /// <param name="repo"></param>
        public CodedObjectEnergyPageModel(LocalRepository repo) : base(repo)
        {

        }

        public bool NoMetersFound
        {
            get
            {
                return noMetersFound;
            }
            set
            {
                noMetersFound = value;
                // Raising the change lets bound views switch between the meter list and the empty
                // state.
                RaisePropertyChanged(nameof(NoMetersFound));
            }
        }

        /// <summary>
        /// Reloads the meters from the server
        /// </summary>
        public ICommand Refresh
        {
            get
            {
                // A new command is built on each get. It always forces a server reload, and the
                // finally clears IsRefreshing even when loading throws, so the refresh indicator
                // stops.
                return new GMAsyncCommand(async () =>
                {
                    try
                    {
                        await LoadMeters(true);
                    }
                    finally
                    {
                        IsRefreshing = false;
                    }
                }, null);
            }
        }

        /// <summary>
        /// Initializes the page with the specified initialization data
        /// </summary>
        /// <param name="initData">The page initialization data</param>
        public async override void Init(object initData)
        {
            // Only forwards to the base. Meters are loaded in ViewIsAppearingAsync, not here.
            base.Init(initData);
        }

        internal async Task LoadMeters(bool forceRefresh = false)
        {
            using (BusyBlock())
            {
                // The lambda lets GetData choose the force flag passed to the repository;
                // forceRefresh is forwarded to it.
                var meters = await GetData(force => repo.GetEnergyMeters(CodedObject.Id, CodedObject.CustomerId, force), "CodedObjectEnergyPageModel_CouldNotRefresh", "CodedObjectEnergyPageModel_NoDataAvailable", forceRefresh);

                // A null result, a null list and an empty list all count as no meters. The method
                // returns before Clear, so Meters keeps its earlier items.
                if (meters?.Meters?.Any() != true)
                {
                    NoMetersFound = true;
                    return;
                }
                NoMetersFound = false;
                // Nullable dates sort null first, so meters without a reading come first, then
                // oldest reading first, then by name. For example, B with no reading, C read on
                // day 2 and A read on day 5 give B, C, A.
                var conv = meters.Meters.OrderBy(r => r.LastReading?.ReadingDate).ThenBy(m => m.Name)
                    .Select(m => new EnergyMeterVM(this, repo) { Id = m.Id, Name = m.Name, ReadingId = m.LastReading?.Id, LastReading = m.LastReading?.Value, LastReadingDate = m.LastReading?.ReadingDate, ReadingUpdatedAt = m.LastReading?.UpdatedDate, History = m.History?.Select(h => new MeterReadingVM { ReadingDate = h.ReadingDate, Reading = h.Value }).ToList() });
                Meters.Clear();
                // ToList runs the lazy query once before the items are added.
                Meters.AddRange(conv.ToList());
            }
        }

        /// <summary>
        /// Handler for the offline-operations message subscribed in ViewIsAppearingAsync.
        /// </summary>
        private async void BackgroundUpdate(IOfflineOperationListener offlineOperationListener, DataUpdatedArgs args)
        {
            if (args == null)
                return;
            // Reloads only when the update touched this object's meter readings; other objects and
            // other data types are ignored.
            if (args.HasUpdated(CodedObject.Id, UpdateDataType.MeterReading))
            {
                await LoadMeters();
            }
        }

        protected async override Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            // Paired with the Unsubscribe in ViewIsDisappearing, so background updates reload only
            // while the page is shown.
            MessagingCenter.Subscribe<IOfflineOperationListener, DataUpdatedArgs>(this, Messaging.OfflineOperationsExecuted, BackgroundUpdate);
            if (IsDataDirty)
            {
                // Forces a server reload when the coded object came from a push notification.
                await LoadMeters(this.CodedObject.FromPushNotification());
                // Cleared after loading so that the next appearance does not reload again.
                ResetDataDirtyBit();
            }

            UsageLogging.LogCodedObjectPage(Model.Process.Energy, CodedObject, CurrentPage);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Unsubscribe<IOfflineOperationListener, DataUpdatedArgs>(this, Messaging.OfflineOperationsExecuted);
        }
    }

    public class MeterReadingVM
    {
        public DateTime ReadingDate { get; set; }
        /// <summary>
        /// Time is dropped, and the result uses the current culture's short date format.
        /// </summary>
        public string ReadingDateStr { get => $"{ReadingDate.Date:d}"; }
        public double Reading { get; set; }
        public string ReadingStr { get => Reading.ToString(); }
    }
}

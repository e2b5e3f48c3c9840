/*
 * Loads the tasks of the current portfolio's facilities and buildings, shows load progress, and
 * lets the user pick a status filter. When the view appears, LoadTasks either flags the portfolio
 * as too large or fetches tasks through the base GetData, reporting progress on the main thread
 * and replacing Tasks with the result. IsLoadingInProgress, TooManyCodedObjects and NoTasksFound
 * together drive CanShowData. The running load's cancellation source is kept in a field so that
 * ViewIsDisappearing can cancel it, and Refresh repeats the load with a forced refresh.
 */
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Portfolio
{
    public class PortfolioTasksPageModel : PortfolioPageModel
    {
        /// <summary>
        /// Compared against Portfolio.Items.Count, not against the number of facilities and
        /// buildings whose ids are sent.
        /// </summary>
        public const int MaximumCodedObjectsToLoadTasksFor = 50;

        public CodedObjectTaskVM SelectedTask
        {
            get;
            set;
        }

        bool noTasksFound;
        /// <summary>
        /// Unlike TooManyCodedObjects, this setter raises notifications even when the value is
        /// unchanged.
        /// </summary>
        public bool NoTasksFound
        {
            get { return noTasksFound; }
            set
            {
                noTasksFound = value;
                RaisePropertyChanged(nameof(NoTasksFound));
                RaisePropertyChanged(nameof(CanShowData));
            }
        }

        bool tooManyCodedObjects;
        public bool TooManyCodedObjects
        {
            get { return tooManyCodedObjects; }
            set
            {
                if (tooManyCodedObjects != value)
                {
                    tooManyCodedObjects = value;
                    RaisePropertyChanged(nameof(TooManyCodedObjects));
                    RaisePropertyChanged(nameof(CanShowData));
                }
            }
        }

        public ObservableCollection<CodedObjectTaskVM> Tasks { get; } = new ObservableCollection<CodedObjectTaskVM>();

        bool isLoadingInProgress;
        public bool IsLoadingInProgress
        {
            get { return isLoadingInProgress; }
            set
            {
                isLoadingInProgress = value;
                RaisePropertyChanged(nameof(IsLoadingInProgress));
                RaisePropertyChanged(nameof(CanShowData));
            }
        }

        int loadingProgressCount;
        public int LoadingProgressCount
        {
            get { return loadingProgressCount; }
            set
            {
                if (loadingProgressCount != value)
                {
                    loadingProgressCount = value;
                    RaisePropertyChanged(nameof(LoadingProgressCount));
                    RaisePropertyChanged(nameof(LoadingProgress));
                    RaisePropertyChanged(nameof(LoadingProgressText));
                }
            }
        }

        public double LoadingProgress
        {
            // Fraction of portfolio items loaded, e.g. 10 loaded of 40 items gives 0.25, shown as
            // "10 / 40" by LoadingProgressText.
            get { return LoadingProgressCount / (double)Portfolio.Items.Count; }
        }

        public string LoadingProgressText
        {
            get { return $"{LoadingProgressCount} / {Portfolio.Items.Count}"; }
        }

        public bool CanShowData
        {
            // True only when no load is running, the item limit is not exceeded and at least one
            // task was found.
            get { return !IsLoadingInProgress && !TooManyCodedObjects && !NoTasksFound; }
        }

        public ICommand Refresh
        {
            get
            {
                // A new command is built on each read. IsRefreshing is left set when the load
                // reports cancellation.
                return new GMAsyncCommand(async () =>
                {
                    bool wasCancelled = false;

                    try
                    {
                        wasCancelled = await LoadTasks(true);
                    }
                    finally
                    {
                        if (!wasCancelled)
                        {
                            IsRefreshing = false;
                        }
                    }
                }, null);
            }
        }

        /// <summary>
        /// Source of the load now running, or null once that load has finished.
        /// </summary>
        CancellationTokenSource loadCancellationSource;

        public PortfolioTasksPageModel(LocalRepository repo)
            : base(repo)
        {
            // Starts on the New filter with the matching action-button color.
            FabColor = TaskStatusColors[Model.TaskStatus.New];
            ActiveFilter = Model.TaskStatus.New;
        }

        protected async override Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await LoadTasks();

            // Recomputed after the load, so a too-large portfolio shows neither the no-tasks state
            // nor data, while an empty result does show the no-tasks state.
            NoTasksFound = !TooManyCodedObjects && Tasks.Count == 0;

            await base.ViewIsAppearingAsync(sender, e);
            UsageLogging.LogCustomerChange(Portfolio, CurrentPage);
            UsageLogging.LogObjectSelection(Portfolio, CurrentPage);
            // Reads the field directly, which is the same value as ActiveFilter.
            UsageLogging.LogPortfolioTask(Portfolio, CurrentPage, activeFilter);
        }

        /// <summary>
        /// Returns true only when GetData gave no data and the token had been cancelled, and false
        /// in every other case. A portfolio with no facilities or buildings changes nothing.
        /// </summary>
        protected async Task<bool> LoadTasks(bool forceRefresh = false)
        {
            bool wasCancelled = false;

            if (Portfolio.FacilitiesAndBuildings.Any())
            {
                if (Portfolio.Items.Count > MaximumCodedObjectsToLoadTasksFor)
                {
                    // Stops before any request, so Tasks keeps whatever it held before.
                    TooManyCodedObjects = true;
                    NoTasksFound = false;
                    return false;
                }
                else
                    TooManyCodedObjects = false;

                CancellationTokenSource cancellationSource = null;
                try
                {
                    IsLoadingInProgress = true;

                    LoadingProgressCount = 0;
                    cancellationSource = new CancellationTokenSource();
                    // Published so that ViewIsDisappearing can cancel this load.
                    loadCancellationSource = cancellationSource;

                    // The progress callback posts each count to the main thread so that the bound
                    // progress properties change there.
                    var data = await GetData(
                            (force, ct) => repo.GetCodedObjectTasks(ct, Portfolio.CustomerId, force, loaded => Device.BeginInvokeOnMainThread(() => LoadingProgressCount = loaded),
                                Portfolio.FacilitiesAndBuildings.Select(fb => fb.Id).ToArray()),
                            "PortfolioTasksPageModel_CouldNotRefresh",
                            "PortfolioTasksPageModel_NoDataAvailable",
                            forceRefresh,
                            cancellationSource.Token);

                    // A null result puts the page into the no-tasks state, and the token's state
                    // tells the caller whether this came from cancellation.
                    if (data == null)
                    {
                        NoTasksFound = true;
                        wasCancelled = cancellationSource.Token.IsCancellationRequested;
                        return wasCancelled;
                    }

                    // The collection is cleared first, so the new tasks replace the old ones
                    // rather than being added to them.
                    Tasks.Clear();
                    Tasks.AddRange(data.Tasks.Select(CodedObjectTaskVM.CreateFromTaskItem));
                    NoTasksFound = Tasks.Count == 0;
                }
                finally
                {
                    // After cancellation the loading flag stays true, so CanShowData stays false.
                    if (!wasCancelled)
                    {
                        IsLoadingInProgress = false;
                    }
                    // Cleared on exit, unless a newer load has replaced it, so a later
                    // ViewIsDisappearing cancels nothing once this load has finished.
                    if (loadCancellationSource == cancellationSource)
                    {
                        loadCancellationSource = null;
                    }
                }
            }

            return false;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Runs after the base handling and does nothing when no load is active.
            loadCancellationSource?.Cancel();
        }

        #region Filters

        Model.TaskStatus activeFilter;

        public Model.TaskStatus ActiveFilter
        {
            get => activeFilter;
            set
            {
                activeFilter = value;
                RaisePropertyChanged(nameof(ActiveFilter));
            }
        }

        public Command OpenFilterMenu
        {
            get
            {
                // Sets the chosen filter without reloading tasks. The action-button color changes
                // only for New, InProgress and Finished, and any other status keeps the previous
                // color.
                return new Command(async () =>
                {
                    var result = await GetStatusFilter(true);
                    ActiveFilter = result;

                    switch (ActiveFilter)
                    {
                        case Model.TaskStatus.New:
                        case Model.TaskStatus.InProgress:
                        case Model.TaskStatus.Finished:
                            FabColor = TaskStatusColors[ActiveFilter];
                            break;
                    }

                });
            }
        }

        Color fabColor;
        public Color FabColor
        {
            get => fabColor;
            set
            {
                // Always raises the change, even for the same color.
                fabColor = value;
                RaisePropertyChanged(nameof(FabColor));
            }
        }

        #endregion
    }
}

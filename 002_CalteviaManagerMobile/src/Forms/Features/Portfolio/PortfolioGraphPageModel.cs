/*
 * Shows up to three summary charts for one portfolio: service requests, maintenance tasks and
 * long-term planning costs. Init takes the portfolio from the base class, then queues one async
 * fetch from the local repository onto the main thread for each process the portfolio allows. Each
 * fetch sets its own loading flag while it runs. It then either passes the summary and the
 * matching observable collection to GraphExtensions or sets its missing flag, and it logs any
 * exception instead of rethrowing it. When the view appears, the base class trims the navigation
 * stack and three usage events are recorded.
 */
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Portfolio
{
    public class PortfolioGraphPageModel : PortfolioPageModel
    {
        #region Members

        /// <summary>
        /// The PPP, PJP and KPP flag pairs belong to the service request, maintenance plan and
        /// long-term planning sections respectively, as Init sets them.
        /// </summary>
        private bool isPPPMissing;

        public bool IsPPPMissing
        {
            get
            {
                return this.isPPPMissing;
            }
            set
            {
                // Raises the change notification only when the value really changes; the other
                // five flag properties follow the same pattern.
                if (isPPPMissing != value)
                {
                    isPPPMissing = value;
                    RaisePropertyChanged(nameof(IsPPPMissing));
                }
            }
        }

        private bool isPJPMissing;

        public bool IsPJPMissing
        {
            get
            {
                return this.isPJPMissing;
            }
            set
            {
                if (isPJPMissing != value)
                {
                    isPJPMissing = value;
                    RaisePropertyChanged(nameof(IsPJPMissing));
                }
            }
        }
        private bool isKPPMissing;

        public bool IsKPPMissing
        {
            get
            {
                return this.isKPPMissing;
            }
            set
            {
                if (isKPPMissing != value)
                {
                    isKPPMissing = value;
                    RaisePropertyChanged(nameof(IsKPPMissing));
                }
            }
        }
        /// <summary>
        /// These auto-property setters raise no change notification, so a binding would not see a
        /// replaced collection; Init only adds to the existing instances through GraphExtensions.
        /// </summary>
        public ObservableCollection<ChartDataItem> Requests { get; set; } = new ObservableCollection<ChartDataItem>();

        public ObservableCollection<ChartDataItem> Tasks { get; set; } = new ObservableCollection<ChartDataItem>();
        
        public ObservableCollection<ChartDataItem> LongTermPlan { get; set; } = new ObservableCollection<ChartDataItem>();

        private bool isPPPLoading;

        public bool IsPPPLoading
        {
            get
            {
                return this.isPPPLoading;
            }
            set
            {
                if (isPPPLoading != value)
                {
                    isPPPLoading = value;
                    RaisePropertyChanged(nameof(IsPPPLoading));
                }
            }
        }
        private bool isPJPLoading;

        public bool IsPJPLoading
        {
            get
            {
                return this.isPJPLoading;
            }
            set
            {
                if (isPJPLoading != value)
                {
                    isPJPLoading = value;
                    RaisePropertyChanged(nameof(IsPJPLoading));
                }
            }
        }
        private bool isKPPLoading;

        public bool IsKPPLoading
        {
            get
            {
                return this.isKPPLoading;
            }
            set
            {
                if (isKPPLoading != value)
                {
                    isKPPLoading = value;
                    RaisePropertyChanged(nameof(IsKPPLoading));
                }
            }
        }
        /// <summary>
        /// Created per page model from the app's current translations, and given each chart
        /// collection together with its summary.
        /// </summary>
        private readonly GraphExtensions graphExtensions;
        private readonly IErrorLogger errorLogger;

        #endregion

        #region Methods

        public PortfolioGraphPageModel(LocalRepository repo,IErrorLogger errorLogger) : base(repo)
        {
            graphExtensions = new GraphExtensions(App.CurrentApp.Translations);
            this.errorLogger = errorLogger;
        }

        /// <summary>
        /// Must run after base.Init, which casts initData to PortfolioVM; if that yields null, each
        /// null-conditional check below is not true and no fetch is queued.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            try
            {
                // IsRefreshing covers only building and queuing the actions: the finally resets it
                // once they are scheduled, not when their fetches finish, so the per-section
                // loading flags are what reflect progress.
                IsRefreshing = true;

                var fetchActions = new List<Action>();

                //Get Pre planning process data
                if (Portfolio?.AllowedProcesses.Any(pr => pr == Process.ServiceRequests) == true)
                {
                    // An async lambda converted to Action runs as async void, so no caller can
                    // await it or catch its exceptions; the try/catch inside keeps a failing fetch
                    // from escaping.
                    fetchActions.Add(new Action(async () =>
                    {
                        try
                        {
                            IsPPPLoading = true;
                            var serviceRequestSummary = await repo.GetServiceRequestPortfolioSummary(Portfolio.Id, Portfolio.CustomerId);

                            // Draws the chart only when at least one count is positive: for
                            // example New 0, InProgress 0, Finished 3 draws the graph, while a
                            // null summary or all zeros sets IsPPPMissing instead.
                            if (serviceRequestSummary != null && (serviceRequestSummary.New > 0 || serviceRequestSummary.InProgress > 0 || serviceRequestSummary.Finished > 0))
                            {                                
                                graphExtensions.AddServiceGraph(Requests, serviceRequestSummary);
                            }
                            else
                                IsPPPMissing = true;                        
                        }
                        catch (Exception ex)
                        {
                            errorLogger.Log(ex);
                        }
                        finally
                        {
                            // Runs on success, in the missing case and after a logged exception,
                            // so the section's busy indicator always clears.
                            IsPPPLoading = false;
                        }
                    }));
                }

                //Get Maintenance Planning Process data
                if (Portfolio?.AllowedProcesses.Any(pr => pr == Process.MaintenancePlans) == true)
                {
                    fetchActions.Add(new Action(async () =>
                    {
                        try
                        {
                            IsPJPLoading = true;
                            var maintenanceTaskSummary = await repo.GetMaintenanceTaskPortfolioSummary(Portfolio.Id, Portfolio.CustomerId);

                            // Same rule for tasks: any positive Open, Late or Finished count draws
                            // the graph.
                            if (maintenanceTaskSummary != null && (maintenanceTaskSummary.Open > 0 || maintenanceTaskSummary.Late > 0 || maintenanceTaskSummary.Finished > 0))
                            {
                                graphExtensions.AddMaintenancePlanGraph(Tasks, maintenanceTaskSummary);
                            }
                            else
                                IsPJPMissing = true;                        
                        }
                        catch (Exception ex)
                        {
                            errorLogger.Log(ex);
                        }
                        finally
                        {
                            IsPJPLoading = false;
                        }
                    }));
                }

                //Get Long term planning process data
                if (Portfolio?.AllowedProcesses.Any(pr => pr == Process.LongtermPlanning) == true)
                {
                    fetchActions.Add(new Action(async () =>
                    {
                        try
                        {
                            IsKPPLoading = true;
                            var longTermPlanningCostSummary = await repo.GetLongTermPlanningCostPortfolioSummary(Portfolio.Id, Portfolio.CustomerId);

                            // Unlike the other two graphs, the long-term graph also receives the
                            // selected culture.
                            if (longTermPlanningCostSummary != null && (longTermPlanningCostSummary.ExecutionConsidered > 0 || longTermPlanningCostSummary.ExecutionDecided > 0 || longTermPlanningCostSummary.InProgress > 0 || longTermPlanningCostSummary.Finished > 0))
                            {
                                graphExtensions.AddLongTermPlanGraph(LongTermPlan, longTermPlanningCostSummary, App.CurrentApp.SelectedCulture);
                            }
                            else
                                IsKPPMissing = true;                        
                        }
                        catch (Exception ex)
                        {
                            errorLogger.Log(ex);
                        }
                        finally
                        {
                            IsKPPLoading = false;               
                        }
                    }));
                }
                                
                // The task returned for each action is discarded, so Init returns before any fetch
                // finishes and the three fetches interleave at their awaits; starting them on the
                // main thread keeps the flag and collection updates on the UI thread's context.
                fetchActions.ForEach(t => Device.InvokeOnMainThreadAsync(t));                
            }

            finally
            {
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Calls the base first so the navigation stack is trimmed before logging. It then records
        /// a customer change, an object selection and a portfolio task event with
        /// TaskStatus.Unknown for the current portfolio and page.
        /// </summary>
        protected async override Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            UsageLogging.LogCustomerChange(Portfolio, CurrentPage);
            UsageLogging.LogObjectSelection(Portfolio, CurrentPage);
            UsageLogging.LogPortfolioTask(Portfolio, CurrentPage, Model.TaskStatus.Unknown);
        }
        #endregion
    }

    /// <summary>
    /// A chart point that pairs a string Type with a numeric Value; the three collections above
    /// hold these.
    /// </summary>
    public class ChartDataItem
    {
        #region Members
        public string Type { get; set; }
        public double Value { get; set; }
        #endregion
    }
}

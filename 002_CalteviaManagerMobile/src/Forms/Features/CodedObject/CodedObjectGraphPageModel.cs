/*
 * Builds the chart data for one coded object's graph page, with one chart for each process the
 * object allows: service requests, maintenance tasks and long-term planning costs. Init queues one
 * async loader per allowed process and then dispatches each to the main thread. Each loader
 * fetches a summary from the repository and fills its bound collection through GraphExtensions
 * when any count is positive; otherwise it sets its Missing flag. The Loading and Missing flags
 * raise change notifications, so the view can switch between spinner, chart and empty state.
 */
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
	public class CodedObjectGraphPageModel : CodedObjectPageModel
	{
		/// <summary>
		/// The Missing flags start false, and this class only ever sets them to true, never back.
		/// </summary>
		private bool isPPPMissing;
		private bool isPJPMissing;
		private bool isKPPMissing;
		private bool isPPPLoading;
		private bool isPJPLoading;
		private bool isKPPLoading;
		private readonly GraphExtensions graphExtensions;
		private readonly IErrorLogger errorLogger;

		/// <summary>
		/// Like the other five flags, this raises PropertyChanged only when the value really
		/// changes, so repeated sets cause no extra notifications.
		/// </summary>
		public bool IsPPPMissing
		{
			get { return isPPPMissing; }
			set
			{
				if (isPPPMissing != value)
				{
					isPPPMissing = value;
					RaisePropertyChanged(nameof(IsPPPMissing));
				}
			}
		}

		public bool IsPJPMissing
		{
			get { return isPJPMissing; }
			set
			{
				if (isPJPMissing != value)
				{
					isPJPMissing = value;
					RaisePropertyChanged(nameof(IsPJPMissing));
				}
			}
		}

		public bool IsKPPMissing
		{
			get { return isKPPMissing; }
			set
			{
				if (isKPPMissing != value)
				{
					isKPPMissing = value;
					RaisePropertyChanged(nameof(IsKPPMissing));
				}
			}
		}

		public bool IsPPPLoading
		{
			get { return isPPPLoading; }
			set
			{
				if (isPPPLoading != value)
				{
					isPPPLoading = value;
					RaisePropertyChanged(nameof(IsPPPLoading));
				}
			}
		}

		public bool IsPJPLoading
		{
			get { return isPJPLoading; }
			set
			{
				if (isPJPLoading != value)
				{
					isPJPLoading = value;
					RaisePropertyChanged(nameof(IsPJPLoading));
				}
			}
		}

		public bool IsKPPLoading
		{
			get { return isKPPLoading; }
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
		/// These collections are created once and filled in place by GraphExtensions. Bindings see
		/// new items through ObservableCollection notifications, because the auto-property setters
		/// raise no change event.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem> Requests { get; set; } = new System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem>();
		public System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem> Tasks { get; set; } = new System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem>();
		public System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem> LongTermPlan { get; set; } = new System.Collections.ObjectModel.ObservableCollection<Portfolio.ChartDataItem>();

		public CodedObjectGraphPageModel(LocalRepository repo, IErrorLogger errorLogger) : base(repo)
		{
			graphExtensions = new GraphExtensions(App.CurrentApp.Translations);
			this.errorLogger = errorLogger;
		}

		public override void Init(object initData)
		{
			base.Init(initData);
			// The loaders are collected first and started together only after all three process
			// checks.
			var toInit = new List<Action>();

			// The queued lambdas are async Action delegates, so the busy block ends before their
			// awaits complete. The per-chart Loading flags track the real work instead.
			using (BusyBlock())
			{
				// Comparing with true treats a null CodedObject as having no allowed process, so
				// no loader is queued.
				if (CodedObject?.AllowedProcesses.Any(pr => pr == Process.ServiceRequests) == true)
				{
					toInit.Add(async () =>
					{
						try
						{
						IsPPPLoading = true;
							var summary = await repo.GetServiceRequestObjectSummary(CodedObject.Id, CodedObject.CustomerId);
							// A summary whose counts are all zero (New 0, InProgress 0, Finished
							// 0) is treated like null. The chart is marked missing instead of
							// being drawn empty.
							if (summary != null && (summary.New > 0 || summary.InProgress > 0 || summary.Finished > 0))
							{
								graphExtensions.AddServiceGraph(Requests, summary);
							}
							else
							{
							IsPPPMissing = true;
							}
						}
						catch (System.Exception e)
						{
							// The exception is logged and swallowed, and a failed fetch does not
							// set the Missing flag.
							errorLogger.Log(e);
						}
						finally
						{
						// Runs after success, an empty summary and failure alike, so the spinner
						// always stops.
						IsPPPLoading = false;
						}
					});
				}
				if (CodedObject?.AllowedProcesses.Any(pr => pr == Process.MaintenancePlans) == true)
				{
					toInit.Add(async () =>
					{
						try
						{
						IsPJPLoading = true;
							var summary = await repo.GetMaintenanceTaskObjectSummary(CodedObject.Id, CodedObject.CustomerId);
							if (summary != null && (summary.Open > 0 || summary.Late > 0 || summary.Finished > 0))
							{
								graphExtensions.AddMaintenancePlanGraph(Tasks, summary);
							}
							else
							{
							IsPJPMissing = true;
							}
						}
						catch (System.Exception e)
						{
							errorLogger.Log(e);
						}
						finally
						{
						IsPJPLoading = false;
						}
					});
				}
				if (CodedObject?.AllowedProcesses.Any(pr => pr == Process.LongtermPlanning) == true)
				{
					toInit.Add(async () =>
					{
						try
						{
						IsKPPLoading = true;
							var summary = await repo.GetLongTermPlanningCostObjectSummary(CodedObject.Id, CodedObject.CustomerId);
							if (summary != null && (summary.ExecutionConsidered > 0 || summary.ExecutionDecided > 0 || summary.InProgress > 0 || summary.Finished > 0))
							{
								// Only this graph also receives the selected culture.
								graphExtensions.AddLongTermPlanGraph(LongTermPlan, summary, App.CurrentApp.SelectedCulture);
							}
							else
							{
							IsKPPMissing = true;
							}
						}
						catch (System.Exception e)
						{
							errorLogger.Log(e);
						}
						finally
						{
						IsKPPLoading = false;
						}
					});
				}

				// The returned tasks are not awaited, so Init returns before any summary has
				// loaded.
				toInit.ForEach(t => Device.InvokeOnMainThreadAsync(t));
			}
		}

		protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
		{
			await base.ViewIsAppearingAsync(sender, e);
			// After the base handling, records a usage entry with status New each time the view
			// appears.
			UsageLogging.LogObjectTask(CodedObject, CurrentPage, TaskStatus.New);
		}
	}
}

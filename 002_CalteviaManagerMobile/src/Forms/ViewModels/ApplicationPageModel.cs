/*
 * Base page model for the app's screens. It holds the local repository, the toast service and the
 * translations, and tracks busy and refreshing flags that drive an activity indicator. It loads
 * cacheable data through GetData, which retries stale results with a forced refresh and falls back
 * to the cache when that fails. It also offers shared navigation commands, a create-action prompt
 * limited to a coded object's allowed processes, and a status filter menu. Init sets a dirty flag,
 * and QueueRefreshFromPreviousPage sets the same flag on earlier pages in the navigation stack.
 * ViewIsAppearing logs a pending resume login before it calls the overridable
 * ViewIsAppearingAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using FreshMvvm;

using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Forms.Features.Settings;
using Caltevia.Manager.Mobile.Forms.Features.OwnTasks;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Forms.Features.Notifications;
using Caltevia.Manager.Mobile.Forms.Features.EditFavorites;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public abstract class ApplicationPageModel : FreshBasePageModel
	{
		/// <summary>
		/// Static and shared by every derived page model; it maps six statuses to theme colors.
		/// </summary>
		protected readonly static Dictionary<TaskStatus, Color> TaskStatusColors = new Dictionary<TaskStatus, Color>
		{
			[TaskStatus.Unknown] = CalteviaMobileTheme.UnknownStatusColor,
			[TaskStatus.New] = CalteviaMobileTheme.OpenStatusColor,
            [TaskStatus.Draft] = CalteviaMobileTheme.DraftStatusColor,
			[TaskStatus.InProgress] = CalteviaMobileTheme.InProgressStatusColor,
			[TaskStatus.Finished] = CalteviaMobileTheme.FinishedStatusColor,
			[TaskStatus.Approved] = CalteviaMobileTheme.ApprovedStatusColor,
		};

		protected readonly Mobile.Services.LocalRepository repo;
		/// <summary>
		/// Resolved from the dependency service on every access rather than stored; GetData calls
		/// it with ?., so a null result just skips logging.
		/// </summary>
		protected IErrorLogger ErrorLogger => DependencyService.Get<IErrorLogger>();
		protected Mobile.Services.TimeService Time => App.Time;
		public readonly IToast toaster;

		private bool isBusy;

		/// <summary>
		/// The setter also raises ShouldShowActivityIndicator, because that property is derived
		/// from this flag.
		/// </summary>
		public bool IsBusy
		{
			get { return isBusy; }
			set 
			{
				isBusy = value; 
				RaisePropertyChanged(nameof(IsBusy));
				RaisePropertyChanged(nameof(ShouldShowActivityIndicator));
			}
		}

		private bool isRefreshing;
		public bool IsRefreshing
		{
			get { return isRefreshing; }
			set
			{
				isRefreshing = value;
				RaisePropertyChanged(nameof(IsRefreshing));
				RaisePropertyChanged(nameof(ShouldShowActivityIndicator));
			}
		}

		/// <summary>
		/// With IsBusy and IsRefreshing both true this gives false, so the indicator stays hidden
		/// during a refresh.
		/// </summary>
		public bool ShouldShowActivityIndicator => IsBusy && !IsRefreshing;

		/// <summary>
		/// Sets IsBusy for the life of a using block: the constructor sets it true and Dispose sets
		/// it false. Nested blocks are not counted, so disposing an inner block clears IsBusy while
		/// an outer block is still open.
		/// </summary>
		protected IDisposable BusyBlock() => new BusyBlockImpl(this);
		class BusyBlockImpl : IDisposable
		{
			readonly ApplicationPageModel model;
			public BusyBlockImpl(ApplicationPageModel model)
			{
				this.model = model;
				model.IsBusy = true;
			}
			public void Dispose()
			{
				model.IsBusy = false;
			}
		}

		/// <summary>
		/// Read once from the current app when the instance is created; R looks keys up here.
		/// </summary>
		protected Localization.Resources resources { get; } = App.CurrentApp.Translations;

		public ApplicationPageModel(Mobile.Services.LocalRepository repo)
		{
			this.repo = repo;
			this.toaster = Xamarin.Forms.DependencyService.Get<Caltevia.Manager.Mobile.Forms.Services.IToast>();
		}

		/// <summary>
		/// Every freshly initialized page starts with IsDataDirty true, until a derived page calls
		/// ResetDataDirtyBit.
		/// </summary>
		public override void Init(object initData)
		{
			base.Init(initData);
			MarkDataAsDirty();
		}

		/// <summary>
		/// nullDataErrorResId names the message shown when the data can't be loaded, where
		/// getFailedResourceKey is not given.
		/// </summary>
		protected Task<T> GetData<T>(Func<bool, Task<T>> generator, string forceFailedResourceKey = null, string getFailedResourceKey = null, bool forceRefresh = false, string nullDataErrorResId = null) where T : class, ICacheable
		{
			// Adapts a generator that takes no token and passes CancellationToken.None;
			// nullDataErrorResId is used only when getFailedResourceKey is null.
			return GetData<T>((refresh, cancellationToken) =>
			{
				return generator(refresh);
			}, forceFailedResourceKey, getFailedResourceKey ?? nullDataErrorResId, forceRefresh, CancellationToken.None);
		}

		/// <summary>
		/// Example flow: the first call with forceRefresh false returns stale data, so the method
		/// calls itself with true. If that call throws, the forceFailed toast is shown and the
		/// cache is read through a wrapper that never forces. A null result from the generator
		/// fails at the IsStale check and takes the exception path.
		/// </summary>
		protected async Task<T> GetData<T>(Func<bool, CancellationToken, Task<T>> generator, string forceFailedResourceKey, string getFailedResourceKey, bool forceRefresh, CancellationToken cancellationToken) where T : class, ICacheable
		{
			try
			{
				T data = await generator(forceRefresh, cancellationToken);

				// Only one forced retry happens; once forceRefresh is true, stale data is returned
				// as it is.
				if (data.IsStale && forceRefresh == false)
				{
					// Try again with forced refresh
					return await GetData(generator, forceFailedResourceKey, getFailedResourceKey, true, cancellationToken).ConfigureAwait(false);
				}

				return data;
			}
			catch (TaskCanceledException)
			{
				// Cancellation returns null with no toast and no log entry.
				return null;
			}
			catch (Exception ex)
			{
				// The direct inner exception is checked too, so a login failure wrapped one level
				// deep is recognized; deeper nesting is not.
				if (ex is ServerIntegration.InvalidLoginException || ex.InnerException is ServerIntegration.InvalidLoginException)
				{
					// The token is invalid, probably because it's expired

					await LoginPageModel.ShowLoginPage();

					// Returns null after the login page is shown, with no toast and no log entry.
					return null;
				}
				else if(forceRefresh)
                {
					// Force refresh failed, display toast and try again while falling back to the cache and displaying an alert if it fails

					ShowToast(forceFailedResourceKey);

					// This retry's generator never forces, so stale data is returned as the cache holds it
					// and a failure reaches the logging branch.
					return await GetData((_, ct) => generator(false, ct), forceFailedResourceKey, getFailedResourceKey, false, cancellationToken).ConfigureAwait(false);
				}
                else
                {
					// Reached only for non-forced loads. The error is logged, the get-failed
					// message is toasted, and callers receive null.
					ErrorLogger?.Log(ex);

                    ShowToast(getFailedResourceKey);

					return null;
                }
			}
		}

        /// <summary>
        /// Null or empty keys show nothing, so callers that pass no key get no toast.
        /// </summary>
        private void ShowToast(string resourceKey)
        {
			if (!string.IsNullOrEmpty(resourceKey))
            {
				toaster.ShowToast(R(resourceKey));
			}
        }

        public string R(string key)
        {
			return resources.GetText(key);
		}

		/// <summary>
		/// Each navigation getter builds a new Command on every read, and the command pushes the
		/// named page model.
		/// </summary>
		public Command NavigateToOwnTasks => new Command(async () =>
		{
			await CoreMethods.PushPageModel<OwnTasksPageModel>();
		});

		public Command NavigateToCodedObjects => new Command(async () =>
		{
			await CoreMethods.PushPageModel<FavoritePortfoliosPageModel>();
		});

		public Command NavigateToNotifications => new Command(async () =>
		{
			await CoreMethods.PushPageModel<NotificationsPageModel>();
		});

		public Command NavigateToSettings => new Command(async () =>
		{
			await CoreMethods.PushPageModel<SettingsPageModel>();
		});

		public Command NavigateToEditFavorites => new Command(async () =>
		{
			await CoreMethods.PushPageModel<EditFavoritesPageModel>();
		});

        /// <summary>
        /// async void, so the caller cannot await the navigation or observe its failures.
        /// </summary>
        public async void NavigateToTask(CodedObjectTaskVM task)
		{
			if (task == null)
				// This happens randomly
				return;

			await task.Tapped();
		}

        /// <summary>
        /// Example: given ServiceRequests and Audits where only ServiceRequests is allowed, a
        /// single yes/no alert titled with the CreateNewDialog_ServiceRequest text appears. With
        /// several allowed processes, the CreateNewMenu_ labels are shown in an action sheet
        /// instead.
        /// </summary>
        protected async Task ShowCreateActions(CodedObjectVM codedObject, params Process[] processes)
        {
            if (codedObject == null) return;

            var actions = new Dictionary<string, Action>();

            // A deferred query that keeps the order of the processes argument and is evaluated
            // again by Count and ForEach. A process passed twice adds the same label twice, and
            // Dictionary.Add throws on the duplicate key.
            var allowedProcesses = processes.Where(x => codedObject.AllowedProcesses.Contains(x));
            var singleAction = allowedProcesses.Count() == 1;

            allowedProcesses.ForEach(process =>
                {
                    switch (process)
                    {
                        case Process.ServiceRequests:
                            actions.Add(singleAction ? R("CreateNewDialog_ServiceRequest") : R("CreateNewMenu_ServiceRequest"), async () =>
                            {
                                await CoreMethods
                                    .PushPageModel<Features.ServiceRequest.CreatePageModel>(new CreateServiceRequestVM(codedObject));
                            });
                            break;
                        case Process.MaintenanceNotes:
                            actions.Add(singleAction ? R("CreateNewDialog_MaintenanceNote") : R("CreateNewMenu_MaintenanceNote"), async () =>
                            {
                                await CoreMethods
                                    .PushPageModel<Features.MaintenanceNote.CreatePageModel>(codedObject);
                            });
                            break;
                        case Process.LongtermPlanning:
                            actions.Add(singleAction ? R("CreateNewDialog_LongTermPlanAction") : R("CreateNewMenu_LongTermPlanAction"), async () =>
                            {
                                await CoreMethods
                                    .PushPageModel<CreateKPPActionPageModel>(new CreateKPPActionPageVM(codedObject));
                            });
                            break;
                        case Process.Audits:
                            actions.Add(singleAction ? R("CreateNewMenu_Audit") : R("CreateNewMenu_Audit"), async () =>
                            {
                                await CoreMethods
                                    .PushPageModel<Features.Audit.CreatePageModel>(new CreateAuditActionPageVM
                                    {
                                        CodedObject = codedObject
                                    }, includeBubbling: true);
                            });
                            break;
                    }
                });

            // Nothing is shown when none of the given processes is allowed on the object.
            if (!actions.Any()) return;

            if (actions.Count == 1)
            {
                var action = actions.Keys.Single();
                var yesText = R("Common_Yes");
                var noText = R("Common_No");

                // The label is the alert title with no message; the stored async action runs only
                // on yes and is not awaited.
                if (await CoreMethods.DisplayAlert(action, null, yesText, noText))
                    actions.Values.Single()();
            }
            else
            {
                var result = await CoreMethods.DisplayActionSheet(R("CreateNewMenu_Title"), R("CreateNewMenu_Cancel"),
                    null, actions.Keys.ToArray());

                // Cancel gives null or the cancel text, and neither is a key, so no action runs.
                if (result != null && actions.ContainsKey(result))
                    actions[result]();
            }
        }

		/// <summary>
		/// Returns Unknown on cancel; includeNew false leaves New out of the menu. Choices are
		/// matched by translated text, so if two labels translate the same, the earlier check wins.
		/// </summary>
		public async Task<TaskStatus> GetStatusFilter(bool includeNew = true)
		{
			var open = R("TaskStatusMenu_New");
			var inProgress = R("TaskStatusMenu_InProgress");
			var finished = R("TaskStatusMenu_Finished");

			var selected = await CoreMethods.DisplayActionSheet(R("TaskStatusMenu_Title"), 
				R("TaskStatusMenu_Cancel"), null, includeNew ? new[] { open, inProgress, finished } : new[] { inProgress, finished });

			if (selected == open) return TaskStatus.New;
			if (selected == inProgress) return TaskStatus.InProgress;
			if (selected == finished) return TaskStatus.Finished;
			return TaskStatus.Unknown;
		}

        /// <summary>
        /// Example: with 5 pages and includeAllParents false, start is 2 and only index 3, the page
        /// directly below the current one, is marked. With true, indexes 3, 2 and 1 are marked, and
        /// the root at index 0 is not visited.
        /// </summary>
        protected void QueueRefreshFromPreviousPage(bool includeAllParents = false)
        {
            if (Application.Current.MainPage?.Navigation?.NavigationStack?.Count <= 1)
                return;

            int start = includeAllParents ? 0 : Application.Current.MainPage.Navigation.NavigationStack.Count - 3;

            for (int i = Application.Current.MainPage.Navigation.NavigationStack.Count - 2; i > start; i--)
            {
                // Pages whose model does not derive from this class are skipped.
                if (Application.Current.MainPage.Navigation.NavigationStack[i].GetModel() is ApplicationPageModel page)
                {
                    page.MarkDataAsDirty();
                }
            }
        }

		protected void MarkDataAsDirty()
        {
			dataWasMarkedDirty = true;
        }

        protected void ResetDataDirtyBit()
        {
			dataWasMarkedDirty = false;
        }

        /// <summary>
        /// Set by Init and by later pages through QueueRefreshFromPreviousPage; only
        /// ResetDataDirtyBit clears it.
        /// </summary>
        private bool dataWasMarkedDirty;

        protected bool IsDataDirty => dataWasMarkedDirty;

		/// <summary>
		/// Resolved from the FreshIOC container on every access.
		/// </summary>
		public UsageLogMessages UsageLogging => FreshIOC.Container.Resolve<UsageLogMessages>();

		/// <summary>
		/// Only settable from outside; ViewIsAppearing reads it and clears it.
		/// </summary>
		public bool LogResumeLoginRequested { private get; set; }

		protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			if (LogResumeLoginRequested)
			{
				// Cleared before the await, so an appearance during the login logging does not log
				// a second time.
				LogResumeLoginRequested = false;

				await App.LogLogIn(false, true);
			}

			await ViewIsAppearingAsync(sender, e);
		}

		/// <summary>
		/// Does nothing by default; derived pages override it to do async work each time the view
		/// appears.
		/// </summary>
		protected virtual Task ViewIsAppearingAsync(object sender, EventArgs e)
		{
			return Task.FromResult(0);
		}
	}
}

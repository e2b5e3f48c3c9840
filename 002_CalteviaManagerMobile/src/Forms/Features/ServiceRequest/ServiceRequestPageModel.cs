/*
 * Drives the detail screen of one service request task, with data from the local repository: it
 * loads the request settings and the request itself, maps the request into a view model, and lets
 * the user edit the four classifications, change status through a popup, add comments, contact the
 * reporter, open attached images and jump to a linked audit point. Init must run first, because it
 * sets Task and settings, which almost every other member reads. A status change runs in steps:
 * OpenStatusChangeMenu builds the choices, picking one sets one of three exclusive flags, and
 * AcceptStateChange runs the matching repository call. ExecuteChangeActionStatus then updates Task
 * and forces a reload. The class also serves as the controller of the request's image list and
 * loads file content on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using FreshMvvm;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Repository;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
	public class ServiceRequestPageModel
		: ApplicationPageModel, IDocumentFileListController
	{
		/// <summary>
		/// Used only by OpenAuditPoint, to load the audit that holds the linked audit point.
		/// </summary>
		private readonly IAuditRepository auditRepository;

		/// <summary>
		/// Classification lists, required flags and the comment rule loaded in Init; it stays null
		/// when loading fails, which disables AcceptStateChange.
		/// </summary>
		private ServiceRequestSettings settings;

		public ServiceRequestPageModel(LocalRepository repo, IAuditRepository auditRepository)
			: base(repo)
		{
			this.auditRepository = auditRepository;

			// Starts with the open colour; UpdateFab replaces it once the task status is known.
			FabColor = CalteviaMobileTheme.OpenStatusColor;
			EmailReporterTappedCommand = new GMAsyncCommand(SendEmail);
			CallReporterTappedCommand = new Command(Call);

			OpenAuditPointPageTappedCommand = new Command(async o => await OpenAuditPoint(o));
		}

		/// <summary>
		/// Replaces the four pick lists and their required flags with the loaded settings; when
		/// settings is null the lists are left as they are, which right after construction means
		/// empty.
		/// </summary>
		private void InitializeClassifications()
		{
			if (settings != null)
			{
				Urgencies.Clear();
				Urgencies.AddRange(settings.Urgencies);
				UrgencyRequired = settings.UrgencyRequired;

				AdviceTypes.Clear();
				AdviceTypes.AddRange(settings.AdviceTypes);
				AdviceTypeRequired = settings.AdviceTypeRequired;

				ServiceAreas.Clear();
				ServiceAreas.AddRange(settings.ServiceAreas);
				ServiceAreaRequired = settings.ServiceAreaRequired;

				CostCenters.Clear();
				CostCenters.AddRange(settings.CostCenters);
				CostCenterRequired = settings.CostCenterRequired;
			}
		}

		public CodedObjectTaskVM Task { get; set; }

		/// <summary>
		/// A null Task counts as id 0, so this is true only for a loaded task with a positive id.
		/// </summary>
		public bool HasTaskId { get { return (Task?.Id ?? 0L) > 0L; } }

		private ServiceRequestTaskVM serviceRequest;
		public ServiceRequestTaskVM ServiceRequest
		{
			get { return serviceRequest; }
			set
			{
				serviceRequest = value;
				RaisePropertyChanged();
			}
		}

		public Color ListBackgroundColor { get { return Color.White; } }

		private bool showLongTrail;
		public bool ShowLongTrail
		{
			get
			{
				return showLongTrail;
			}
			set
			{
				showLongTrail = value;
				RaisePropertyChanged();
			}
		}

		public Command ToggleTrailMode
		{
			get
			{
				// The command can run only after a request has loaded, since both trail forms come
				// from ServiceRequest.
				return new GMAsyncCommand(async () => ShowLongTrail = !ShowLongTrail, () => ServiceRequest != null);
			}
		}

		public Command Save
		{
			get
			{
				return new GMAsyncCommand(
					async () =>
					{
						using (BusyBlock())
						{
							// A picker that was never touched leaves its selection null, so the
							// ids start from the explicit selections only.
							long? serviceAreaId = SelectedServiceArea?.Id;
							long? adviceTypeId = SelectedAdviceType?.Id;
							long? urgencyId = SelectedUrgency?.Id;
							long? costcenterId = SelectedCostCenter?.Id;

							// if no selection was made but service request has values, try them up

							if (!serviceAreaId.HasValue && !string.IsNullOrEmpty(ServiceRequest.ServiceArea))
							{
								// Fallback by name: if nothing is selected but the request shows
								// the urgency "high", an item named "High" in settings matches
								// case-insensitively and its Id is saved; with no match the id
								// stays null.
								serviceAreaId = FindSelectedItem(settings.ServiceAreas, ServiceRequest.ServiceArea)?.Id;
							}

							if (!adviceTypeId.HasValue && !string.IsNullOrEmpty(ServiceRequest.AdviceTypeName))
							{
								adviceTypeId = FindSelectedItem(settings.AdviceTypes, ServiceRequest.AdviceTypeName)?.Id;
							}

							if (!urgencyId.HasValue && !string.IsNullOrEmpty(ServiceRequest.Urgency))
							{
								urgencyId = FindSelectedItem(settings.Urgencies, ServiceRequest.Urgency)?.Id;
							}

							if (!costcenterId.HasValue && !string.IsNullOrEmpty(ServiceRequest.CostCenterName))
							{
								costcenterId = FindSelectedItem(settings.CostCenters, ServiceRequest.CostCenterName)?.Id;
							}

							// A null id is passed on as is, along with the task, coded object and
							// customer keys that identify the request.
							await repo.UpdateServiceRequest(
								Task.Id,
								Task.CodedObjectId,
								Task.CustomerId,
								serviceAreaId,
								adviceTypeId,
								urgencyId,
								costcenterId);

							// Reloads so that the names shown match what was stored before the
							// toast and the queued refresh of the previous page.
							await RefreshServiceRequest();

							toaster.ShowToast(R("ServiceRequest_Edit_Saved"));

							QueueRefreshFromPreviousPage(true);
						}
					},
					R("ServiceRequest_Create_Save_Failed"));
			}
		}

		/// <summary>
		/// Returns the first item whose Name equals selectedItem, ignoring case; with duplicate
		/// names the earlier one wins, and with no match the result is null.
		/// </summary>
		private NameIdObject FindSelectedItem(IEnumerable<NameIdObject> items, string selectedItem)
		{
			return items.FirstOrDefault(obj => string.Compare(selectedItem, obj.Name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public override async void Init(object initData)
		{
			base.Init(initData);

			// The navigation data must be a CodedObjectTaskVM; every later step reads Task.
			Task = initData as CodedObjectTaskVM;

			// An id of 0 marks a task that has not been synced, so the page explains this and
			// closes itself rather than query the repository.
			if (Task.Id == 0)
			{
				await CoreMethods.DisplayAlert(
					R("ServiceRequestPage_Task_NotSynced_Title"),
					R("ServiceRequestPage_Task_NotSynced_Message"),
					R("ServiceRequestPage_Task_NotSynced_Cancel"));

				await CoreMethods.PopPageModel(false, true);
				return;
			}

			try
			{
				IsRefreshing = true;

				UpdateFab();

				// Settings load before the request, and InitializeClassifications runs after it,
				// so the pick lists are filled only once both loads have finished.
				settings = await this.GetData(_ => repo.GetServiceRequestSettings(Task.CodedObjectId, Task.CustomerId), null, "ServiceRequestPageModel_SettingsNotAvailable");
				SettingsAvailable = settings != null;

				// A page opened from a push notification forces a fresh load instead of accepting
				// cached data.
				await RefreshServiceRequest(initData.FromPushNotification());

				InitializeClassifications();
			}
			finally
			{
				// Runs even when a load throws, so the audit link state and the refresh indicator
				// are always reset from whatever ServiceRequest holds.
				AuditPoint = ServiceRequest?.AuditPoint;
				HasAuditPoint = AuditPoint != null;

				IsRefreshing = false;
			}
		}

		protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
		{
			await base.ViewIsAppearingAsync(sender, e);

			// The previous page can differ each time the view appears, so bindings must re-read
			// the navigation rule before the style is resolved.
			RaisePropertyChanged(nameof(CanNavigateToAuditPointPage));

			ResolveDynamicStyles();

			UsageLogging.LogDetailPage(Task, Process.ServiceRequests, CurrentPage);
		}

		public string _simpleTrail;

		private Color fabColor;
		public Color FabColor
		{
			get
			{
				return fabColor;
			}
			set
			{
				fabColor = value;
				RaisePropertyChanged();
			}
		}

		public string SimpleTrail
		{
			get
			{
				return _simpleTrail;
			}
			set
			{
				// The change event fires only when the text actually differs.
				if (value != _simpleTrail)
				{
					_simpleTrail = value;
					RaisePropertyChanged();
				}
			}
		}

		private bool settingsAvailable;
		public bool SettingsAvailable
		{
			get
			{
				return settingsAvailable;
			}
			set
			{
				settingsAvailable = value;
				RaisePropertyChanged();
			}
		}

		private bool sortOrderAscending;
		public bool SortOrderAscending
		{
			get
			{
				return sortOrderAscending;
			}
			set
			{
				sortOrderAscending = value;
				RaisePropertyChanged();
			}
		}

		public bool ServiceAreaRequired { get; set; }

		public bool AdviceTypeRequired { get; set; }

		public bool UrgencyRequired { get; set; }

		public bool CostCenterRequired { get; set; }

		public string CostCenterName
		{
			get
			{
				return ServiceRequest.CostCenterName;
			}
		}

		public string Status
		{
			get
			{
				return Task.Status.ToString();
			}
		}

		private NameIdObject selectedServiceArea;
		public NameIdObject SelectedServiceArea
		{
			get => selectedServiceArea;
			// A null selection clears the picker but keeps the name already on ServiceRequest.
			// Raising ServiceRequest makes bindings to its fields re-read the copied name; the
			// three setters below follow the same pattern.
			set
			{
				selectedServiceArea = value;
				if (value != null)
				{
					ServiceRequest.ServiceArea = value.Name;
				}
				RaisePropertyChanged();
				RaisePropertyChanged($"{nameof(ServiceRequest)}");
			}
		}
		public BindableCollection<NameIdObject> ServiceAreas { get; set; } = new BindableCollection<NameIdObject>();

		private NameIdObject selectedAdviceType;
		public NameIdObject SelectedAdviceType
		{
			get => selectedAdviceType;
			set
			{
				selectedAdviceType = value;
				if (value != null)
				{
					ServiceRequest.AdviceTypeName = value.Name;
				}
				RaisePropertyChanged();
				RaisePropertyChanged($"{nameof(ServiceRequest)}");
			}
		}
		public BindableCollection<NameIdObject> AdviceTypes { get; set; } = new BindableCollection<NameIdObject>();

		private NameIdObject selectedUrgency;
		public NameIdObject SelectedUrgency
		{
			get => selectedUrgency;
			set
			{
				selectedUrgency = value;
				if (value != null)
				{
					ServiceRequest.Urgency = value.Name;
				}
				RaisePropertyChanged();
				RaisePropertyChanged($"{nameof(ServiceRequest)}");
			}
		}
		public BindableCollection<NameIdObject> Urgencies { get; set; } = new BindableCollection<NameIdObject>();

		private NameIdObject selectedCostCenter;
		public NameIdObject SelectedCostCenter
		{
			get => selectedCostCenter;
			set
			{
				selectedCostCenter = value;
				if (value != null)
				{
					ServiceRequest.CostCenterName = value.Name;
				}
				RaisePropertyChanged();
				RaisePropertyChanged($"{nameof(ServiceRequest)}");
			}
		}
		public BindableCollection<NameIdObject> CostCenters { get; set; } = new BindableCollection<NameIdObject>();

		private NameIdObjectSelectable selectedStatus;
		public NameIdObjectSelectable SelectedStatus
		{
			get => selectedStatus;
			set
			{
				selectedStatus = value;
				RaisePropertyChanged();
				// ChangeModelStatus runs after this property has changed and before
				// AvailableStatus is announced, because it replaces that collection.
				ChangeModelStatus();
				RaisePropertyChanged($"{nameof(AvailableStatus)}");
			}
		}

		public BindableCollection<NameIdObjectSelectable> AvailableStatus { get; set; } = new BindableCollection<NameIdObjectSelectable>();


		private string stateChangeComment;
		public string StateChangeComment
		{
			get
			{
				return stateChangeComment;
			}
			set
			{
				if (stateChangeComment != value)
				{
					stateChangeComment = value;
					RaisePropertyChanged();
				}
			}
		}

		private bool requestOpen;
		/// <summary>
		/// RequestOpen, RequestInProgress and RequestFinished are exclusive: setting one true
		/// clears the other two, while setting one false touches nothing else. So at most one is
		/// true, and clearing never calls back into a setter that clears again.
		/// </summary>
		public bool RequestOpen
		{
			get => requestOpen;

			set
			{
				requestOpen = value;
				RaisePropertyChanged();

				if (requestOpen)
				{
					RequestFinished = false;
					RequestInProgress = false;
				}
			}
		}

		private bool requestInProgress;
		public bool RequestInProgress
		{
			get => requestInProgress;

			set
			{
				requestInProgress = value;
				RaisePropertyChanged();

				if (requestInProgress)
				{
					RequestOpen = false;
					RequestFinished = false;
				}
			}
		}

		private bool requestFinished;
		public bool RequestFinished
		{
			get => requestFinished;

			set
			{
				requestFinished = value;
				RaisePropertyChanged();

				if (requestFinished)
				{
					RequestOpen = false;
					RequestInProgress = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds AvailableStatus so that only the chosen entry is marked default and the final
		/// entry is marked last, then maps the id to a flag: 0 to open, 1 to in progress, 2 to
		/// finished. Any other id leaves the flags unchanged.
		/// </summary>
		private void ChangeModelStatus()
		{
			if (SelectedStatus != null)
			{
				long statusId = SelectedStatus.Id;
				var newStatus = new BindableCollection<NameIdObjectSelectable>();
				foreach (var status in AvailableStatus)
				{
					status.IsDefault = false;
					newStatus.Add(status);
				}
				// First needs the selected id to be in AvailableStatus, which holds whenever the
				// selection came from that list.
				newStatus.First(x => x.Id == statusId).IsDefault = true;
				newStatus.Last().IsLast = true;

				AvailableStatus = newStatus;

				switch (statusId)
				{
					case 0:
						RequestOpen = true;
						break;
					case 1:
						RequestInProgress = true;
						break;
					case 2:
						RequestFinished = true;
						break;
				}
			}
		}

		/// <summary>
		/// Marks st as default exactly when its id equals statusId, and clears the mark otherwise.
		/// </summary>
		private static void SetDefaultStatus(long statusId, NameIdObject st)
		{
			if (st.Id == statusId)
			{
				st.IsDefault = true;
			}
			else
			{
				st.IsDefault = false;
			}
		}

		public Command OpenStatusChangeMenu
		{
			get
			{
				return new Command(async () =>
				{
					// PopulateStatus sets the flag for the current status, and choosing the
					// default target then moves the flag to that target. For a New task,
					// RequestOpen is set first, then selecting In progress sets RequestInProgress
					// and clears RequestOpen.
					PopulateStatus(); // prepare status menu

					SelectedStatus = AvailableStatus.FirstOrDefault(s => s.IsDefault == true);

					// Clear comment
					StateChangeComment = "";

					await PopupNavigation.Instance.PushAsync(new ChangeStatePopup { BindingContext = this }, true);
				});
			}
		}

		/// <summary>
		/// Offers only the moves out of the current status. Finished offers In progress only; In
		/// progress offers New and Finished, with Finished as default; New offers In progress, the
		/// default, and Finished. Any other status leaves the list empty, so no selection is made.
		/// </summary>
		private void PopulateStatus()
		{
			var translate_toNew = App.CurrentApp.Translations.GetText(@"ServiceRequestView_TaskStatus_New");
			var translate_toInProgress = App.CurrentApp.Translations.GetText(@"ServiceRequestView_TaskStatus_InProgress");
			var translate_toFinished = App.CurrentApp.Translations.GetText(@"ServiceRequestView_TaskStatus_Finished");

			AvailableStatus = new BindableCollection<NameIdObjectSelectable>();
			var toNew = new NameIdObjectSelectable
			{
				Name = translate_toNew,
				Id = 0L,
				IsDefault = false
			};
			var toInProgress = new NameIdObjectSelectable
			{
				Name = translate_toInProgress,
				Id = 1L,
				IsDefault = false
			};
			var toFinished = new NameIdObjectSelectable
			{
				Name = translate_toFinished,
				Id = 2L,
				IsDefault = false
			};

			if (Status == TaskStatus.Finished.ToString())
			{
				RequestFinished = true;
				toInProgress.IsDefault = true;
				toInProgress.IsLast = true;
				AvailableStatus.Add(toInProgress);
			}
			else if (Status == TaskStatus.InProgress.ToString())
			{
				RequestInProgress = true;
				toFinished.IsDefault = true;
				toFinished.IsLast = true;
				AvailableStatus.Add(toNew);
				AvailableStatus.Add(toFinished);
			}
			else if (Status == TaskStatus.New.ToString())
			{
				RequestOpen = true;
				toInProgress.IsDefault = true;
				toFinished.IsLast = true;
				AvailableStatus.Add(toInProgress);
				AvailableStatus.Add(toFinished);
			}
		}

		/// <summary>
		/// Each read of these command properties builds a new command instance.
		/// </summary>
		public Command CancelStateChange
		{
			get
			{
				return new GMAsyncCommand(
					async () =>
					{
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.SafePopAsync(true);
						return;
					});
			}
		}

		public Command AcceptStateChange
		{
			get
			{
				return new GMAsyncCommand(
					async (o) =>
					{
						// The popup closes before the repository call, so a busy indicator or
						// failure is shown on the page itself.
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.SafePopAsync(true);

						// Because the flags are exclusive, at most one of these three changes
						// runs.
						if (RequestOpen)
						{
							await ChangeStatusToNew(StateChangeComment);
						}

						if (RequestInProgress)
						{
							await ChangeStatusToInProgress(StateChangeComment);
						}

						if (RequestFinished)
						{
							await ChangeStatusToFinished(StateChangeComment);
						}
					}, o =>
					{
						// Accepting needs loaded settings and, when the settings require a
						// comment, a comment that is not blank.
						return settings != null && (!settings.IsCommentingMandatory || !string.IsNullOrWhiteSpace(StateChangeComment));
					});
			}
		}

		public async Task ChangeStatusToNew(string comment)
		{
			Func<Task<TaskStatus>> func = async () =>
			{
				await repo.ReopenServiceRequest(Task.Id, comment, Task.CodedObjectId, Task.CustomerId);
				toaster.ShowToast(R("ServiceRequestView_Reopened"));
				return TaskStatus.New;
			};

			await ExecuteChangeActionStatus(comment, func);
		}

		public async Task ChangeStatusToInProgress(string comment)
		{
			Func<Task<TaskStatus>> func = async () =>
			{
				await repo.StartServiceRequestProgress(Task.Id, comment, Task.CodedObjectId, Task.CustomerId);

				// Task.Status still holds the old value here, since ExecuteChangeActionStatus
				// updates it only after this function returns, which is how a first start is told
				// apart from a return to in progress.
				toaster.ShowToast(
					Task.Status == TaskStatus.New ?
					R("ServiceRequestView_StartedProgress") : R("ServiceRequestView_ReturnedToInProgress"));
				return TaskStatus.InProgress;
			};

			await ExecuteChangeActionStatus(comment, func);
		}

		public async Task ChangeStatusToFinished(string comment)
		{
			Func<Task<TaskStatus>> func = async () =>
			{
				await repo.FinishServiceRequestProgress(Task.Id, comment, Task.CodedObjectId, Task.CustomerId);
				return TaskStatus.Finished;
			};

			await ExecuteChangeActionStatus(comment, func);
			// A finished request closes the page once the status has been stored.
			await CoreMethods.PopPageModel(false, true);
		}

		/// <summary>
		/// Runs the repository change, copies its resulting status onto Task and raises its change,
		/// then forces a fresh load so that the trail, comments and button colour match.
		/// </summary>
		private async Task ExecuteChangeActionStatus(string comment, Func<Task<Model.TaskStatus>> stateChange)
		{
			using (BusyBlock())
			{
				var newState = await stateChange();
				// Set task data
				Task.Status = newState;
				// Each status change raises the task's comment counter by one, as the change is
				// sent together with a comment.
				Task.Comments++;
				RaisePropertyChanged(nameof(Task));

				await RefreshServiceRequest(true);
			}
		}

		public ICommand EmailReporterTappedCommand { get; set; }
		public ICommand CallReporterTappedCommand { get; set; }
		public void Call()
		{
			try
			{
				// Xamarin.Essentials throws ArgumentNullException for an empty or null number and
				// FeatureNotSupportedException where no dialer exists; each case is caught below.
				PhoneDialer.Open(ServiceRequest.ReportedBy.PhoneNumber);
			}
			catch (ArgumentNullException)
			{ } // phone number was empty or null
			catch (FeatureNotSupportedException)
			{ // phone dialer not supported (e.g. simulator)
				toaster.ShowToast(R("ServiceRequestPage_PhoneDialerNotSupported"));
			}
			catch (Exception e)
			{
				ErrorLogger?.Log(e);
			}
		}

		public async Task SendEmail()
		{
			try
			{
				// Addressed to the reporter, with the coded object name as subject and the task
				// description as body.
				var message = new EmailMessage
				{
					Subject = Task.CodedObjectName,
					Body = Task.Description,
					To = new List<string> { ServiceRequest.ReportedBy.Email }
				};

				await Email.ComposeAsync(message);
			}
			catch (FeatureNotSupportedException)
			{ // email not supported
				toaster.ShowToast(R("MaintenanceNotePage_SendingEmailNotSupported"));
			}
			catch (Exception e)
			{
				ErrorLogger?.Log(e);
			}
		}

		private string newComment;
		public string NewComment
		{
			get
			{
				return newComment;
			}
			set
			{
				if (newComment != value)
				{
					newComment = value;
					RaisePropertyChanged();
					// Lets the add button enable or disable as soon as the text becomes blank or
					// non-blank.
					AddNewComment.ChangeCanExecute();
				}
			}
		}

		public bool CommentVisibleToAuthor { get; set; }

		public Command StartAddingNewComment
		{
			get
			{
				return new GMAsyncCommand(async () =>
				{
					await PopupNavigation.Instance.PushAsync(new AddCommentPage() { BindingContext = this }, true);
					return;
				});
			}
		}

		public Command CancelAddingNewComment
		{
			get
			{
				return new GMAsyncCommand(
					async () =>
					{
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.SafePopAsync(true);
						return;
					});
			}
		}

		public Command AddNewComment
		{
			get
			{
				return new GMAsyncCommand(
					async o =>
					{
						using (BusyBlock())
						{
							await repo.AddServiceRequestComment(Task.Id, Task.CodedObjectId, Task.CustomerId, NewComment, CommentVisibleToAuthor);

							// The text is cleared before the popup closes, so reopening the popup
							// starts empty.
							NewComment = "";
							await PopupNavigation.Instance.SafePopAsync(true);

							await RefreshServiceRequest();

							return;
						}
					},
					o => !string.IsNullOrWhiteSpace(NewComment));
			}
		}

		public Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender)
		{
			// Adding is not available on mobile client.
			throw new NotSupportedException();
		}

		public Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
		{
			// Removing is not available on mobile client.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gives a result in every case. A null file gives a toast and null. Offline, only the
		/// stored thumbnail is returned. A type outside the supported image list gives null.
		/// Otherwise the content comes from the repository inside a ProcessingFile scope, and any
		/// failure is logged and gives null.
		/// </summary>
		public async Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
		{
			if (imageVM == null)
			{
				toaster.ShowToast(R("ServiceRequestPage_ImageLoad_Failed"));
				return null;
			}

			if (!Connectivity.NetworkAccess.IsConnected())
			{
				toaster.ShowToast(R("ServiceRequestPage_ImageLoad_Offline"));
				return imageVM.ThumbnailData;
			}

			// Do not try loading image or any other files that are unsupported
			// otherwise can crash the app.
			if (!DocumentFileListViewVM.SupportedImageMimetypes.Contains(imageVM.FileType.ToLower()))
			{
				toaster.ShowToast(R("ServiceRequestPage_ImageLoad_UnsupportedType"));
				return null;
			}

			try
			{
				using (imageVM.ProcessingFile())
				{
					return await repo.GetServiceRequestFileContent(Task.Id, Task.CustomerId, imageVM.DocumentId, imageVM.FileId);
				}
			}
			catch (Exception ex)
			{
				ErrorLogger?.Log(ex);
			}

			return null;
		}

		public Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
		{
			// The viewer opens only once the file data has been loaded; otherwise the call
			// finishes at once and nothing happens.
			return imageVM.DocumentData != null
				? CoreMethods.PushPageModel<ImageViewerPageModel>(new ImageViewerPageModel { ImageSource = imageVM.DocumentData, Description = imageVM.FileName })
				: System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// Builds the view model from a repository request. Absent service area, advice type,
		/// urgency or cost center become null names, and the reporter fields are copied one by one.
		/// </summary>
		private ServiceRequestTaskVM CreateServiceRequestTaskVM(Model.ServiceRequest req)
		{
			var vm = new ServiceRequestTaskVM
			{
				ServiceArea = req.ServiceArea?.Name,
				ReportedBy = new TaskReporterDetailsVM
				{
					DisplayName = req.Reporter.Name,
					PhoneNumber = req.Reporter.Phone,
					Email = req.Reporter.Email,
					CostCenterId = req.Reporter.CostCenterId
				},
				ServiceObject = req.ServiceObject,
				AdviceTypeName = req.AdviceType?.Name,
				Urgency = req.Urgency?.Name,
				ServiceAreaVisible = req.ServiceAreaVisible,
				AdviceTypeVisible = req.AdviceTypeVisible,
				UrgencyVisible = req.UrgencyVisible,
				CostCentersVisible = req.CostCenterVisible,
				CostCenterName = req.CostCenter?.Name
			};

			// Comments are shown newest first, each timestamp formatted as day.month.year and
			// 24-hour time.
			vm.Comments = req.Comments
				.OrderByDescending(c => c.WrittenAt)
				.Select(c => new TaskCommentVM
				{
					CommentText = c.Text,
					CommentedBy = c.Author,
					CommentedAt = c.WrittenAt.ToString("dd.MM.yyyy HH:mm")
				}).ToList();

			// The image list reports to this page model, so its file loading and showing come back
			// through LoadDocumentFile and ShowDocumentFile.
			vm.Images = new DocumentFileListViewVM(this)
			{
				CanAddDocumentFile = false
			};

			vm.AuditPoint = CreateAuditPointIdentifier(req);

			vm.SimpleTrail = CreateSimpleTrail(req.Trail);
			vm.AssetTrail = CreateTrail(req.Trail);

			vm.Images.DocumentFiles.AddRange(req.Images.Select(i => DocumentFileVM.FromAttachment(i, canRemove: false)));

			return vm;
		}

		/// <summary>
		/// With no trail, the result is a one-element array holding the coded object name.
		/// </summary>
		private string[] CreateTrail(AssetTrail trail)
		{
			if (trail == null)
			{
				return new[] { Task.CodedObjectName };
			}

			return trail.GetEnumerable().Select(t => t.Name).ToArray();
		}

		/// <summary>
		/// Starts with the trail's own name, then adds each name that the parent's GetEnumerable
		/// yields, joined by " / ". If it yields A and then B, a trail named X gives "X / A / B".
		/// </summary>
		private string CreateSimpleTrail(AssetTrail trail)
		{
			if (trail == null)
			{
				return Task.CodedObjectName;
			}

			var sb = new StringBuilder(trail.Name);
			trail?.Parent?.GetEnumerable()?.ForEach(t =>
			{
				sb.Append(" / ");
				sb.Append(t.Name);
			});

			return sb.ToString();
		}

		/// <summary>
		/// Returns null when the request has no audit point id; a missing audit or group id becomes
		/// -1.
		/// </summary>
		private AuditPointIdentifier CreateAuditPointIdentifier(Model.ServiceRequest req)
		{
			if (req?.AuditPointId == null)
			{
				return null;
			}

			return new AuditPointIdentifier
			{
				Id = req.AuditPointId.Value,
				AuditId = req.AuditId ?? -1,
				GroupId = req.AuditGroupId ?? -1,
				Name = req.AuditPointName
			};
		}

		private async Task RefreshServiceRequest(bool forceRefresh = false)
		{
			// When the load gives no request, the previous ServiceRequest stays in place and only
			// the trail text falls back to the coded object name.
			var request = await this.GetData(_ => repo.GetServiceRequest(Task.Id, Task.CodedObjectId, Task.CustomerId), null, "ServiceRequestPageModel_NoDataAvailable", forceRefresh);
			if (request == null)
			{
				SimpleTrail = Task.CodedObjectName;
				return;
			}

			ServiceRequest = CreateServiceRequestTaskVM(request);
			SimpleTrail = ServiceRequest?.SimpleTrail ?? Task.CodedObjectName;

			UpdateFab();
		}

		private void UpdateFab()
		{
			// Any status other than these three keeps the current colour.
			switch (Task.Status)
			{
				case TaskStatus.New:
					FabColor = CalteviaMobileTheme.OpenStatusColor;
					break;

				case TaskStatus.InProgress:
					FabColor = CalteviaMobileTheme.InProgressStatusColor;
					break;

				case TaskStatus.Finished:
					FabColor = CalteviaMobileTheme.FinishedStatusColor;
					break;
			}
		}

		private void ResolveDynamicStyles()
		{
			// The link style is placed in the page resources under a fixed key, so the view picks
			// up whether the audit point is shown as clickable.
			CurrentPage.Resources["ServiceRequestAuditPointLinkStyle"] = AuditPointLinkStyle;
		}

		#region Audit point

		private AuditPointIdentifier auditPoint;
		public AuditPointIdentifier AuditPoint
		{
			get => auditPoint;
			set
			{
				auditPoint = value;
				RaisePropertyChanged();
			}
		}

		private bool hasAuditPoint;
		public bool HasAuditPoint
		{
			get => hasAuditPoint;
			set
			{
				hasAuditPoint = value;
				RaisePropertyChanged();
			}
		}

		public bool CanNavigateToAuditPointPage
		{
			get
			{
				// Navigation is refused when the previous page is of a listed type. A page opened
				// from an audit point page therefore shows the link as plain text.
				return !parentPagesNotAllowedToNavigateBackTo.Any(pageType => pageType == PreviousPageModel?.GetType());
			}
		}

		#region Styles

		public ICommand OpenAuditPointPageTappedCommand { get; set; }

		public object AuditPointLinkStyle
		{
			get
			{
				// The two application resource keys choose between the clickable and the plain
				// field look.
				return CanNavigateToAuditPointPage ?
					Xamarin.Forms.Application.Current.Resources["ClickableFieldValue"] :
					Xamarin.Forms.Application.Current.Resources["FieldValue"];
			}
		}

		#endregion

		private async Task OpenAuditPoint(object obj)
		{
			using (BusyBlock())
			{
				// Without an audit point, audit id 0 is requested. The group and then the point
				// are picked by the ids stored on AuditPoint, and the page is pushed with both.
				var audit = await auditRepository.LoadAudit(Task.CustomerId, Task.CodedObjectId, AuditPoint?.AuditId ?? 0L);
				var auditIdentifier = new AuditIdentifier
				{
					Id = audit.AuditId,
					CustomerId = Task.CustomerId,
					CodedObjectId = Task.CodedObjectId,
					CodedObjectName = Task.CodedObjectName
				};

				var vmGroup = AuditGroupVM.From(auditIdentifier, audit.Groups.FirstOrDefault(g => g.Id == AuditPoint.GroupId));
				var data = new InitAuditPointPageModel
				{
					Audit = auditIdentifier,
					AuditGroup = vmGroup,
					AuditPoint = vmGroup.Points.FirstOrDefault(ap => ap.Id == AuditPoint.Id)
				};

				await App.CurrentApp.CoreMethods.PushPageModel<AuditPointPageModel>(data);
			}
		}

		/// <summary>
		/// Page model types from which this page must not offer navigation to an audit point.
		/// </summary>
		private readonly ReadOnlyCollection<Type> parentPagesNotAllowedToNavigateBackTo =
			new List<Type>
			{
				typeof(AuditPointPageModel)
			}.AsReadOnly();

		#endregion
	}
}

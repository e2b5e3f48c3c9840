/*
 * Shows one maintenance note for a task, lets the user phone or email the person who reported it,
 * and lets them finish the note with a comment. Init stores the task passed in, leaves the page if
 * the task has no server id, then loads creation options, then the note, then fills the service
 * areas. Every repository call and every command reads the Task set in Init. A loaded note's
 * images can only be viewed: this class is their list controller and refuses adds and removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote
{
    public partial class MaintenanceNotePage : CalteviaContentPage
    {
    }

    /// <summary>
    /// Passes itself to each DocumentFileListViewVM it builds, so the image list calls back into
    /// the controller methods at the end of this class.
    /// </summary>
    public class MaintenanceNotePageModel : ApplicationPageModel, IDocumentFileListController
    {
        private Color fabColor;
        private NameIdObject selectedServiceArea;
        public BindableCollection<NameIdObject> ServiceAreas { get; set; } = new BindableCollection<NameIdObject>();

        private MaintenanceNoteVM note;
        private MaintenanceNoteCreationOptions maintenanceNoteCreationOptions;

        public MaintenanceNoteVM Note
        {
            get => note;
            set
            {
                note = value;
                RaisePropertyChanged(nameof(Note));
            }
        }

        public CodedObjectTaskVM Task { get; set; }

        public Color FabColor
        {
            get => fabColor;
            set
            {
                fabColor = value;
                RaisePropertyChanged(nameof(FabColor));
            }
        }

        /// <summary>
        /// Also writes the value into Note.ServiceArea and raises a Note change, so it needs a Note
        /// already built by RefreshNote.
        /// </summary>
        public NameIdObject SelectedServiceArea 
        {
            get => selectedServiceArea;
            set
            {
                selectedServiceArea = value;
                Note.ServiceArea = value;
                RaisePropertyChanged(nameof(SelectedServiceArea));
                RaisePropertyChanged(nameof(Note));
            }
        }

        public ICommand EmailReporterTappedCommand { get; set; }
        public ICommand CallReporterTappedCommand { get; set; }

        /// <summary>
        /// Starts with the open-status colour because no task is known yet; UpdateFab recolours the
        /// button once Init has the task.
        /// </summary>
        public MaintenanceNotePageModel(LocalRepository repo) : base(repo)
        {
            FabColor = CalteviaMobileTheme.OpenStatusColor;
            EmailReporterTappedCommand = new GMAsyncCommand(SendEmail);
            CallReporterTappedCommand = new Command(Call);
        }

        /// <summary>
        /// An ArgumentNullException is ignored with no message, an unsupported dialer shows a
        /// toast, and any other failure is only logged.
        /// </summary>
        public void Call()
        {
            try
            {
                PhoneDialer.Open(Note.CreatedBy.PhoneNumber);
            }
            catch (ArgumentNullException)
            {
                // do nothing
            }
            catch (FeatureNotSupportedException)
            {
                toaster.ShowToast(R("MaintenanceNotePage_PhoneDialerNotSupported"));
            }
            catch (Exception ex)
            {
                ErrorLogger?.Log(ex);
            }
        }

        /// <summary>
        /// The subject and body come from the task, and the only recipient is the reporter's email
        /// from the loaded note.
        /// </summary>
        public async Task SendEmail()
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = Task.CodedObjectName,
                    Body = Task.Description,
                    To = new List<string>() { Note.CreatedBy.Email },
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                toaster.ShowToast(R("MaintenanceNotePage_SendingEmailNotSupported"));
            }
            catch (Exception ex)
            {
                ErrorLogger?.Log(ex);
            }
        }

        /// <summary>
        /// The task must be set before base.Init and before any load, because every repository call
        /// below reads its ids.
        /// </summary>
        public async override void Init(object initData)
        {
            Task = initData as CodedObjectTaskVM;
            base.Init(initData);

            // An id of 0 means the task is not yet synced, so there is nothing to fetch: the user
            // is told and the page closes before any load starts.
            if (Task.Id == 0)
            {
                await CoreMethods.DisplayAlert(R("MaintenanceNotePage_Task_NotSynced_Title"),
                                               R("MaintenanceNotePage_Task_NotSynced_Message"),
                                               R("MaintenanceNotePage_Task_NotSynced_Cancel"));
                await CoreMethods.PopPageModel(modal: false, animate: true);
                return;
            }

            // The finally block clears IsRefreshing even when a load throws.
            try
            {
                IsRefreshing = true;
                UpdateFab();

                // Creation options are not force-refreshed; a null result leaves SettingsAvailable
                // false, which hides state changes and skips the service-area fill.
                maintenanceNoteCreationOptions = await GetData<MaintenanceNoteCreationOptions>(_ => repo.GetMaintenanceNoteCreationOptions(Task.CodedObjectId, Task.CustomerId),
                                                                                               nullDataErrorResId: "MaintenanceNotePageModel_SettingsNotAvailable",
                                                                                               forceRefresh: false);

                SettingsAvailable = (maintenanceNoteCreationOptions != null);

                // The note is force-refreshed only when the page was opened from a push
                // notification. InitializeClassifications must follow this call because it reads
                // Note.Images.
                await RefreshNote(initData.FromPushNotification());

                InitializeClassifications();
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        protected async override Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            UsageLogging.LogDetailPage(Task, Process.MaintenanceNotes, CurrentPage);
        }

        /// <summary>
        /// Each call builds a new Note, so the image list and reporter details are rebuilt rather
        /// than merged. A null result returns early and keeps the previous Note. With no CreatedBy
        /// on the item, the reporter's name, email and phone are all null.
        /// </summary>
        private async Task RefreshNote(bool forceRefresh = false)
        {
            var noteListItem = await GetData<Caltevia.Manager.Mobile.Model.MaintenanceNote>(_ => repo.GetMaintenanceNote(Task.Id, Task.CodedObjectId, Task.CustomerId),
                                                      nullDataErrorResId: "MaintenanceNotePageModel_NoDataAvailable",
                                                      forceRefresh: forceRefresh);

            if (noteListItem == null)
                return;

            UpdateFab();
            Note = new MaintenanceNoteVM
            {
                ObjectName = noteListItem.ObjectName,
                OccurrenceDate = noteListItem.OccurrenceDate,
                LastComment = noteListItem.LastComment,
                ServiceArea = noteListItem.ServiceArea,
                LastUpdatedby = noteListItem.UpdatedInfoBox,
                GenericClassifications = noteListItem.Classifications,
                Images = new DocumentFileListViewVM(this) { CanAddDocumentFile = false },
                CreatedBy = new TaskReporterDetailsVM
                {
                    DisplayName = noteListItem.CreatedBy?.Name,
                    Email = noteListItem.CreatedBy?.Email,
                    PhoneNumber = noteListItem.CreatedBy?.Phone
                }
            };

            // Files are added as not removable, which matches the list created with
            // CanAddDocumentFile set to false.
            Note.Images.DocumentFiles.AddRange(noteListItem.Images.Select(i => DocumentFileVM.FromAttachment(i, canRemove: false)));
        }

        /// <summary>
        /// Statuses other than these three leave the colour as it was.
        /// </summary>
        private void UpdateFab()
        {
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

        /// <summary>
        /// Clear before AddRange keeps repeated calls from duplicating areas. HasImages is set only
        /// here, so it stays false when settings did not load, and is false when Note is null.
        /// </summary>
        private void InitializeClassifications()
        {
            if (SettingsAvailable)
            {
                ServiceAreas.Clear();
                ServiceAreas.AddRange(maintenanceNoteCreationOptions.ServiceAreas);
                HasImages = Note?.Images.HasDocumentFiles ?? false;
            }
        }

        bool settingsAvailable;

        public bool SettingsAvailable
        {
            get => settingsAvailable;
            set
            {
                settingsAvailable = value;
                RaisePropertyChanged(nameof(SettingsAvailable));
                // StateChangeAllowed is computed, so it is re-announced whenever one of its inputs
                // set here changes.
                RaisePropertyChanged(nameof(StateChangeAllowed));
            }
        }

        public bool StateChangeAllowed => !IsFinished && SettingsAvailable;

        bool hasImages;
        public bool HasImages
        {
            get => hasImages;
            set
            {
                hasImages = value;
                RaisePropertyChanged(nameof(HasImages));
            }
        }

        /// <summary>
        /// A new command is built on every read. It writes nothing through the repository; it
        /// reloads the note without forcing a refresh and then shows the saved toast.
        /// </summary>
        public Command Save => new Command(async () =>
        {
            using (BusyBlock())
            {
                await RefreshNote();

                toaster.ShowToast(R("ServiceRequest_Edit_Saved"));
            }
        });

        string stateChangeComment;
        public string StateChangeComment
        {
            get => stateChangeComment;
            set
            {
                // Raises a change only when the text really differs.
                if (stateChangeComment != value)
                {
                    stateChangeComment = value;
                    RaisePropertyChanged(nameof(StateChangeComment));
                }
            }
        }

        /// <summary>
        /// Does nothing for a finished task; otherwise it opens the popup with this page model as
        /// its binding context, so the popup binds to StateChangeComment and the accept and cancel
        /// commands.
        /// </summary>
        public Command StartChangeStateAction => new GMAsyncCommand(async () =>
        {
            if (IsFinished)
                return;

            await PopupNavigation.Instance.PushAsync(new ChangeStatePopup { BindingContext = this }, true);
        });

        public Command CancelStateChange => new GMAsyncCommand(async () =>
        {
            await PopupNavigation.Instance.SafePopAsync(true);
        });

        /// <summary>
        /// The popup closes first, and the finish call runs inside the busy block. The reload, the
        /// button recolour and the queued refresh of the previous page all happen after the block
        /// ends, and then this page is popped. The command can run only when the comment holds
        /// non-whitespace text.
        /// </summary>
        public Command AcceptStateChange => new GMAsyncCommand(async (object o) =>
        {
            using (BusyBlock())
            {
                await PopupNavigation.Instance.SafePopAsync(true);

                await repo.FinishMaintenanceNote(id: Task.Id,
                                                 comment: StateChangeComment,
                                                 codedObjectId: Task.CodedObjectId,
                                                 customerId: Task.CustomerId);
            }

            await RefreshNote();
            UpdateFab();
            QueueRefreshFromPreviousPage();

            await CoreMethods.PopPageModel(modal: false, animate: true);
        }, _ => !string.IsNullOrWhiteSpace(StateChangeComment));

        /// <summary>
        /// Reads the status of the task passed to Init; RefreshNote replaces Note but not Task.
        /// </summary>
        public bool IsFinished => Task.Status == TaskStatus.Finished;

        #region IDocumentFileListController implementation

        /// <summary>
        /// A null result tells the list that nothing was added.
        /// </summary>
        public Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender)
        {
            return System.Threading.Tasks.Task.FromResult<DocumentFileVM>(null);
        }

        /// <summary>
        /// Returning false refuses every removal.
        /// </summary>
        public Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM)
        {
            return System.Threading.Tasks.Task.FromResult(false);
        }

        /// <summary>
        /// With a null file a toast is shown and null returned. Offline, the already loaded
        /// thumbnail is returned instead of the full file. The type check lowercases the file type
        /// before comparing it with the supported image types; an unsupported type only shows a
        /// toast, and the fetch still runs. Fetch failures are logged and give null.
        /// </summary>
        public async Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM)
        {
            if (documentFileVM == null)
            {
                toaster.ShowToast(R("MaintenanceNotePage_ImageLoad_Failed"));
                return null;
            }

            if (!Connectivity.NetworkAccess.IsConnected())
            {
                toaster.ShowToast(R("MaintenanceNotePage_ImageLoad_Offline"));
                return documentFileVM.ThumbnailData;
            }

            if (!DocumentFileListViewVM.SupportedImageMimetypes.Contains(documentFileVM.FileType.ToLower()))
            {
                toaster.ShowToast(R("MaintenanceNotePage_ImageLoad_UnsupportedType"));
            }

            try
            {
                // ProcessingFile scopes the fetch, and the scope ends when the await finishes or
                // throws.
                using (documentFileVM.ProcessingFile())
                {
                    return await repo.GetMaintenanceNoteFileContent(Task.Id, Task.CustomerId, documentFileVM.DocumentId, documentFileVM.FileId);
                }
            }
            catch (Exception exception)
            {
                ErrorLogger?.Log(exception);
            }

            return null;
        }

        /// <summary>
        /// The viewer opens only when full file data is already present; otherwise a completed task
        /// is returned and nothing is shown.
        /// </summary>
        public Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM)
        {
            if (documentFileVM.DocumentData != null)
            {
                var imageViewer = new ImageViewerPageModel { ImageSource = documentFileVM.DocumentData, Description = documentFileVM.FileName };
                return CoreMethods.PushPageModel<ImageViewerPageModel>(imageViewer);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        #endregion
    }

    /// <summary>
    /// Flat display data for the page, filled only by RefreshNote in MaintenanceNotePageModel.
    /// </summary>
    public class MaintenanceNoteVM
    {
        public string LastUpdatedby { get; set; }

        public string LastComment { get; set; }

        public DateTime? OccurrenceDate { get; set; }

        public NameIdObject ServiceArea { get; set; }

        public TaskReporterDetailsVM CreatedBy { get; set; }

        public DocumentFileListViewVM Images { get; set; }

        public string ObjectName { get; internal set; }

        public List<ClassificationValue> GenericClassifications { get; set; }
    }
}

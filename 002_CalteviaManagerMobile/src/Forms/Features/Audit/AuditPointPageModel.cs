/*
 * Drives the screen for one audit point: Init takes the audit, group and point, and the user can
 * then edit the note, pick an answer, toggle not-in-use or serious deficiency, and manage photos,
 * with each of these changes sent through the audit repository. Photos live in a
 * DocumentFileListViewVM that gets this class as its controller, so its add, remove, load and show
 * requests come back to the images region. While the view is shown, a subscription to repository
 * updates keeps AuditPoint in sync, and the point's tasks are loaded on every appearance. An
 * action menu opens service request or long-term planning creation, or copies the point on the
 * server. Init must have run with valid data first, because nearly every command and view event
 * reads Audit and AuditPoint.
 */
using FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.utils;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Repository;
using Caltevia.Manager.Mobile.Services;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;
using Xamarin.Forms.StyleSheets;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    /// <summary>
    /// Passed as the controller to its own image list in the constructor, so the list's file
    /// operations run in this class.
    /// </summary>
    public class AuditPointPageModel : ApplicationPageModel, IAuditPointPageModel, IDocumentFileListController
    {
        private readonly IAuditRepository _auditRepository;
        private readonly IConnectionStatusProvider connectionStatusProvider;
        /// <summary>
        /// Created each time the view appears and disposed when it disappears, so updates are only
        /// applied while the page is visible.
        /// </summary>
        private IDisposable _auditPointChangeSubscription;

        private bool noProceduresFound;

        public AuditIdentifier Audit { get; set; }
        public AuditGroupVM AuditGroup { get; set; }
        public AuditPointVM AuditPoint { get; set; }

        /// <summary>
        /// Capability predicates for the photo source menu items. They are assigned in Init and
        /// stay null if Init returns early.
        /// </summary>
        private Func<Object, Boolean> CanTakePhoto;
        private Func<Object, Boolean> CanPickPhoto;

        /// <summary>
        /// We need to keep track of this, because the "capability tester" for the menu items seems to be async
        /// and is done before the entire camera/gallery is initialized, meaning that it can block the upload
        /// scope indefinitely if we close the popup before the gallery actually initialized. Meaning
        /// that disposing the popup scope during the suggested methods is not an alternative.
        /// </summary>
        private Task<ScopeObject<DocumentFileListViewVM>> newPhotoIndicatorScope;

        /// <summary>
        /// Text edited in the note popup, kept apart from AuditPoint.Note. SetNote sends it to the
        /// repository, and AuditPoint.Note only changes in this class when a repository update
        /// arrives.
        /// </summary>
        private string newNote;

        public AuditPointPageModel(LocalRepository repo,
                                   IAuditRepository auditRepository,
                                   IConnectionStatusProvider connectionStatusProvider)
            : base(repo)
        {
            _auditRepository = auditRepository;
            this.connectionStatusProvider = connectionStatusProvider;
            // The image list calls back into this instance for every add, remove, load and show.
            Images = new DocumentFileListViewVM(this) { CanAddDocumentFile = true };
            // Goes through the private setter, which attaches Tasks_CollectionChanged.
            Tasks = new ObservableCollection<CodedObjectTaskVM>();
        }

        private TaskStatus activeFilter = TaskStatus.New;

        /// <summary>
        /// If the previous page is one of these exact types, CanNavigateToTasks is false. The check
        /// compares runtime types exactly, so subclasses of these types don't match.
        /// </summary>
        private readonly ReadOnlyCollection<Type> parentPagesNotAllowedToNavigateBackTo = new List<Type>()
        {
            typeof(ServiceRequestPageModel),
            typeof(LongTermPlanning.LongTermPlanningActionPageModel)
        }.AsReadOnly();

        #region properties

        public bool NoProceduresFound
        {
            get { return noProceduresFound; }
            set
            {
                if (noProceduresFound != value)
                {
                    noProceduresFound = value;
                    RaisePropertyChanged(nameof(NoProceduresFound));
                }
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// When initData isn't an IAuditPointPageModel, it returns with Audit and AuditPoint left
        /// null. As async void, the caller resumes at the first await, so loading the pictures
        /// finishes later on its own.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            if (!(initData is IAuditPointPageModel initAuditPointPageModelValues))
            {
                return;
            }
            // The lambdas ask the media plugin only when the menu evaluates them, not at Init
            // time.
            this.CanTakePhoto = (o) => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported;
            this.CanPickPhoto = (o) => CrossMedia.Current.IsPickPhotoSupported;

            Audit = initAuditPointPageModelValues.Audit;
            AuditGroup = initAuditPointPageModelValues.AuditGroup;
            AuditPoint = initAuditPointPageModelValues.AuditPoint;
            // Seeds the note popup with the stored note.
            NewNote = AuditPoint.Note;
            // Pictures are fetched only when the point reports having one. Otherwise Images stays
            // empty.
            if (AuditPoint.HasPicture)
            {
                await LoadPictures();
            }
        }

        #endregion

        #region images

        public DocumentFileListViewVM Images { get; private set; }

        /// <summary>
        /// The parameter is the list view model that AddDocumentFile passes as sender. The callback
        /// stores the progress indicator's scope task, so AddDocumentFile can end it after the
        /// upload.
        /// </summary>
        Func<object, Task<MediaFile>> TakePhoto => (parameter) => (parameter as DocumentFileListViewVM).TakePhotoAction(this, "photos/AuditPoints", (s) => this.newPhotoIndicatorScope = s);
        Func<object, Task<MediaFile>> PickPhoto => (parameter) => (parameter as DocumentFileListViewVM).PickPhotoAction(this, (s) => this.newPhotoIndicatorScope = s);
        /// <summary>
        /// Expression-bodied, so a new menu is built on each access, using the predicates as they
        /// are at that moment.
        /// </summary>
        CommandMenu<MediaFile> ChoosePhotoAction => new CommandMenu<MediaFile>(R("AuditPoint_SelectPhotoSource_Title"),
                                                                               R("AuditPoint_SelectPhotoSource_Cancel"),
                                                                               new CommandMenuItem<MediaFile>(R("AuditPoint_SelectPhotoSource_CameraSource"), TakePhoto, CanTakePhoto),
                                                                               new CommandMenuItem<MediaFile>(R("AuditPoint_SelectPhotoSource_GallerySource"), PickPhoto, CanPickPhoto));
        /// <summary>
        /// Replaces the image list with the server's non-deleted pictures. It sets IsRefreshing
        /// inside the reactive call and clears it once the GMTry wrapper completes. On failure,
        /// GMTry shows the load-failed toast.
        /// </summary>
        async Task LoadPictures()
        {
            await new GMTry().WithErrorMessage(toaster, R("AuditPointPage_ImageLoad_Failed")).ExecuteReactive(() =>
            {
                IsRefreshing = true;
                return _auditRepository.LoadAuditPointPictures(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id)
                    .ObserveOnMainThread()
                    .Do(pictures =>
                    {
                        // A null result keeps whatever list is already shown instead of clearing
                        // it.
                        if (pictures != null)
                        {
                            Images.DocumentFiles.Clear();
                            // Only thumbnails come back here. DocumentData stays null, and
                            // LoadDocumentFile fetches the full bytes on demand.
                            Images.DocumentFiles.AddRange(pictures.Where(p => !p.IsDeleted).Select(p => new DocumentFileVM
                            {
                                FileId = p.FileId,
                                DocumentData = null,
                                FileName = p.Name,
                                FileType = p.MimeType,
                                ThumbnailData = p.ThumbnailImage,
                                CanRemoveDocumentFile = true,
                            }));
                        }
                    }).Select(_ => Unit.Default);
            });
            IsRefreshing = false;
        }

        /// <summary>
        /// Shows the source menu, converts the chosen media to a JPEG file view model, uploads it,
        /// and copies the server's file id and thumbnail onto it. It returns null if the user
        /// cancels the menu or if any step fails, in which case GMTry shows the error.
        /// </summary>
        public async Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender)
        {
            DocumentFileVM image = null;
            await new GMTry().WithErrorMessage(toaster, resources).LogError()
                .Execute(async () =>
                {
                    var m = await this.ChoosePhotoAction.ExecuteAsync(sender);
                    if (m == null)
                    {
                        return;
                    }
                    var newImage = await m.ConvertToDocumentFileVM("image/jpeg", true, true);
                    // The media file is disposed once converted, since nothing below uses it
                    // again.
                    m.Dispose();
                    var created = await _auditRepository.AddAuditPointPicture(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, newImage.FileName, newImage.DocumentData, newImage.ThumbnailData);
                    // The server-assigned id replaces the local one, so later deletes and loads
                    // address the stored picture.
                    newImage.FileId = created.FileId;
                    newImage.ThumbnailData = created.ThumbnailImage;
                    AuditPoint.HasPicture = true;
                    image = newImage;
                });

            // Runs whether the add succeeded, failed or was cancelled, so the indicator started by
            // the photo action is ended in every case.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Awaited, not waited on: the indicator's task completes on this main thread, after
                // its delay. Before any photo action the field is null and nothing is ended.
                if (newPhotoIndicatorScope != null)
                    (await newPhotoIndicatorScope)?.EndScope();
            });

            return image;
        }

        /// <summary>
        /// Asks for confirmation, then deletes the picture on the server. It returns true only
        /// after the delete succeeds, and false on cancel or error. This method doesn't change
        /// Images.DocumentFiles itself.
        /// </summary>
        public async Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            bool removed = false;
            await new GMTry().WithErrorMessage(toaster, resources).LogError()
                .Execute(async () =>
                {
                    var confirmed = await CoreMethods.DisplayAlert(
                        R("AuditPointPage_ConfirmRemoveImageTitle"),
                        R("AuditPointPage_ConfirmRemoveImageQuestion"),
                        R("AuditPointPage_ConfirmRemoveImageOK"),
                        R("AuditPointPage_ConfirmRemoveImageCancel"));
                    if (!confirmed)
                    {
                        return;
                    }
                    // Marks the file as being processed for the rest of the lambda, including the
                    // delete call.
                    using var _ = imageVM.ProcessingFile();
                    await _auditRepository.DeleteAuditPointPicture(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, imageVM.FileId);
                    // The count still includes the picture being removed. With 1 file, 1-1=0 gives
                    // false. With 3 files, 2 gives true.
                    AuditPoint.HasPicture = Images.DocumentFiles.Count - 1 > 0;
                    removed = true;
                });

            return removed;
        }

        /// <summary>
        /// Checks run in order: a null view model gives a toast and null, offline gives a toast and
        /// the thumbnail, and an unsupported type shows a toast but still goes on to the download.
        /// Download errors are logged and give null.
        /// </summary>
        public async Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            if (imageVM == null)
            {
                toaster.ShowToast(R("AuditPointPage_ImageLoad_Failed"));
                return null;
            }
            if (connectionStatusProvider.ConnectionState == ConnectionState.Offline)
            {
                toaster.ShowToast(R("AuditPointPage_ImageLoad_Offline"));
                return imageVM.ThumbnailData;
            }
            // The type is lower-cased before the lookup, so "IMAGE/JPEG" matches "image/jpeg".
            if (!DocumentFileListViewVM.SupportedImageMimetypes.Contains(imageVM.FileType.ToLower()))
            {
                toaster.ShowToast(R("AuditPointPage_ImageLoad_UnsupportedType"));
            }
            try
            {
                using var _ = imageVM.ProcessingFile();
                return await _auditRepository.LoadAuditPointPictureData(Audit.CustomerId, AuditPoint.Id, imageVM.FileId);
            }
            catch (Exception e)
            {
                ErrorLogger?.Log(e);
            }
            return null;
        }

        /// <summary>
        /// Opens the viewer with the file's DocumentData as the image and its name as the
        /// description.
        /// </summary>
        public Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            return CoreMethods.PushPageModel<ImageViewerPageModel>(new ImageViewerPageModel { ImageSource = imageVM.DocumentData, Description = imageVM.FileName });
        }

        #endregion

        #region Note

        public string NewNote
        {
            get => newNote;
            set
            {
                newNote = value;
                RaisePropertyChanged(nameof(NewNote));
            }
        }

        /// <summary>
        /// The popup uses this page model as its binding context, so it edits NewNote and calls
        /// SetNote or CancelSettingNote directly.
        /// </summary>
        public ICommand StartSettingNote => new GMAsyncCommand(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new SetAuditNotePage { BindingContext = this });
        });

        /// <summary>
        /// Only closes the popup. NewNote keeps the edited text, so reopening shows it again.
        /// </summary>
        public ICommand CancelSettingNote => new GMAsyncCommand(async () =>
        {
            await PopupNavigation.Instance.SafePopAsync(animate: true);
        });

        /// <summary>
        /// The popup is closed only after the save returns. If SetAuditPointNote throws, the pop is
        /// skipped and the given failure message applies.
        /// </summary>
        public ICommand SetNote => new GMAsyncCommand(async () =>
        {
            using var _ = BusyBlock();
            await _auditRepository.SetAuditPointNote(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, NewNote);
            await PopupNavigation.Instance.SafePopAsync(animate: true);
        },
        R("AuditPointPage_AddNote_Failed"));

        #endregion

        #region actions

        /// <summary>
        /// Toggles the answer locally first, then sends the resulting answer id, which is null when
        /// Answer is null. It is disabled while the point is marked not in use or while an answer
        /// save is pending, which prevents overlapping saves.
        /// </summary>
        public ICommand ChooseAnswerCommand => new GMObservableCommand(
            args =>
            {
                // the command menu passes here the entire "command result" object, not just the underlying AuditPointOption
                if (!(args is AuditPointOptionVM option)) return Observable.Empty<Unit>();

                option.Point.IsSavingAnswer = true;
                option.IsSavingThisAnswer = true;

                option.Point.ToggleAnswer(option);

                return _auditRepository.SetAuditPointAnswer(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, option.Point.Answer?.Id)
                    .Do(_ =>
                    {
                        // The saving flags are cleared when a result or an error arrives, which
                        // lets the command run again.
                        option.IsSavingThisAnswer = option.Point.IsSavingAnswer = false;
                    }, _ex =>
                    {
                        option.IsSavingThisAnswer = option.Point.IsSavingAnswer = false;
                    });
            },
            args => AuditPoint?.IsNotInUse != true && !AuditPoint.IsSavingAnswer
        );

        /// <summary>
        /// Flips the local flag, then sends its inverse as "in use". For example, IsNotInUse going
        /// from false to true sends false.
        /// </summary>
        public ICommand IsNotInUseToggled => new GMObservableCommand(() =>
        {
            AuditPoint.IsNotInUse = !AuditPoint.IsNotInUse;
            return _auditRepository.SetAuditPointIsInUse(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, !AuditPoint.IsNotInUse);
        });

        /// <summary>
        /// Same pattern as IsNotInUseToggled, but the new flag value is sent unchanged.
        /// </summary>
        public ICommand HasSeriousDeficiencyToggled => new GMObservableCommand(() =>
        {
            AuditPoint.HasSeriousDeficiency = !AuditPoint.HasSeriousDeficiency;
            return _auditRepository.SetAuditPointHasSeriousDeficiency(Audit.CustomerId, Audit.CodedObjectId, Audit.Id, AuditPoint.Id, AuditPoint.HasSeriousDeficiency);
        });

        #endregion

        #region tasks

        private ObservableCollection<CodedObjectTaskVM> tasks;
        /// <summary>
        /// The setter moves the CollectionChanged handler from the old collection to the new one,
        /// so only the current collection refreshes ShowTasks and NoTasksTitleVisibility.
        /// </summary>
        public ObservableCollection<CodedObjectTaskVM> Tasks
        {
            get => tasks;
            private set
            {
                if (tasks != value)
                {
                    if (tasks != null)
                    {
                        tasks.CollectionChanged -= Tasks_CollectionChanged;
                    }
                    tasks = value;
                    if (tasks != null)
                    {
                        tasks.CollectionChanged += Tasks_CollectionChanged;
                    }
                    RaisePropertyChanged(nameof(Tasks));
                    RaisePropertyChanged(nameof(ShowTasks));
                    RaisePropertyChanged(nameof(NoTasksTitleVisibility));
                }
            }
        }

        /// <summary>
        /// Adding or clearing items changes Tasks.Any(), so both derived visibilities are raised
        /// again.
        /// </summary>
        private void Tasks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ShowTasks));
            RaisePropertyChanged(nameof(NoTasksTitleVisibility));
        }

        public TaskStatus ActiveFilter
        {
            get { return activeFilter; }
            set
            {
                activeFilter = value;
                RaisePropertyChanged(nameof(ActiveFilter));
            }
        }

        /// <summary>
        /// While loading, both are false. Once loaded, exactly one of them is true.
        /// </summary>
        public bool ShowTasks => !TasksLoading && Tasks.Any();
        public bool NoTasksTitleVisibility => !TasksLoading && !Tasks.Any();

        private bool tasksLoading = false;
        /// <summary>
        /// Raises the derived visibilities on every set, even when the value doesn't change.
        /// </summary>
        public bool TasksLoading
        {
            get => tasksLoading;
            set
            {
                tasksLoading = value;
                RaisePropertyChanged(nameof(TasksLoading));
                RaisePropertyChanged(nameof(ShowTasks));
                RaisePropertyChanged(nameof(NoTasksTitleVisibility));
            }
        }

        /// <summary>
        /// Re-evaluated on each read against the current PreviousPageModel. A null previous model
        /// matches none of the listed types, so it returns true.
        /// </summary>
        public bool CanNavigateToTasks => !this.parentPagesNotAllowedToNavigateBackTo.Any(pageType => pageType == this.PreviousPageModel?.GetType());

        /// <summary>
        /// With refresh set, the repository is told to always refresh. Otherwise it refreshes only
        /// if necessary. GetData receives the resource keys for the no-data and refresh-failed
        /// messages.
        /// </summary>
        private async Task LoadAuditTasks(bool refresh = false)
        {
            TasksLoading = true;

            var data = await GetData(async forceRefresh =>
                await _auditRepository.LoadAuditPointTasks(Audit.CustomerId, AuditPoint.Id, refresh ? RefreshBehaviorEnum.RefreshAlways : RefreshBehaviorEnum.RefreshIfNecessary),
                "AuditPointPageModel_NoDataAvailable",
                "AuditPointPageModel_CouldNotRefresh",
                refresh);

            // A null result leaves the previous tasks in place.
            if (data != null)
            {
                // Clears and refills the same collection instead of replacing it, so the handler
                // stays attached and the visibilities follow each change.
                Tasks.Clear();
                Tasks.AddRange(data.Tasks.Select(CodedObjectTaskVM.CreateFromTaskItem));
            }
            TasksLoading = false;
        }
        #endregion

        #region protected overrides

        /// <summary>
        /// On every appearance, it resubscribes to point updates, reloads the tasks, refreshes the
        /// navigation flag and logs the detail page visit.
        /// </summary>
        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // Disposing first prevents a second subscription when the view appears again without
            // disappearing in between.
            _auditPointChangeSubscription?.Dispose();
            // Only updates for this point's id are applied, on the main thread. The repository's
            // IsInUse is stored inverted as IsNotInUse.
            _auditPointChangeSubscription = _auditRepository.GetAuditPointUpdates()
                                                            .Where(x => x.Id == AuditPoint.Id)
                                                            .ObserveOnMainThread()
                                                            .Subscribe(auditPoint =>
                                                            {
                                                                AuditPoint.HasSeriousDeficiency = auditPoint.HasSeriousDeficiency;
                                                                AuditPoint.IsNotInUse = !auditPoint.IsInUse;
                                                                AuditPoint.Note = auditPoint.Note;

                                                                // If no answer matches SelectedOptionId,
                                                                // selectedOptionVM is null and SetAnswer receives
                                                                // null.
                                                                var selectedOption = auditPoint.Answers.FirstOrDefault(a => a.Id == auditPoint.SelectedOptionId);
                                                                var selectedOptionVM = selectedOption != null ? new AuditPointOptionVM(AuditPoint, selectedOption) : null;

                                                                AuditPoint.SetAnswer(selectedOptionVM);
                                                            });

            // A page pushed from here (e.g. a new action) marks the data dirty: its tasks are fetched again.
            await LoadAuditTasks(IsDataDirty);
            // Cleared after loading, so the next appearance refreshes only if something marks the
            // data dirty again.
            ResetDataDirtyBit();

            // Raised so the binding re-reads it against the current previous page.
            RaisePropertyChanged(nameof(CanNavigateToTasks));

            UsageLogging.LogDetailPage(Audit, Process.Audits, CurrentPage);
       }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Stops applying updates while the page is hidden. ViewIsAppearingAsync creates a new
            // subscription.
            _auditPointChangeSubscription?.Dispose();
        }

        /// <summary>
        /// Returns null when the object isn't found locally, and shows the not-found dialog only if
        /// a page exists. The callers still build their view models, with a null CodedObject in
        /// that case.
        /// </summary>
        private async Task<CodedObjectVM> GetCodedObject(Guid customerId, long codedObjectId)
        {
            var data = await repo.FindFirstCodedObject(customerId, codedObjectId);
            if (data == null)
            {
                if (CurrentPage != null)
                {
                    await ShowNotFoundDialog();
                }
                return null;
            }
            // Marked as coming from a notification. The type maps Facility to 0 and every other
            // type to 1.
            var codedObject = new CodedObjectVM()
            {
                Id = data.ObjectId,
                Name = data.Name,
                CoreMethods = CoreMethods,
                CustomerId = data.CustomerId,
                Latitude = data.Latitude,
                Longitude = data.Longitude,
            };

            //convert old type to new type
            codedObject.Type = (CodedObjectVMType)((data.Type == CodedObjectTypes.Facility) ? 0 : 1);
            ((INotificationTarget)codedObject).FromNotification = true;

            return codedObject;
        }

        /// <summary>
        /// Rebuilt on each access. Each item runs one of the three commands below.
        /// </summary>
        public ICommand CreateActionsheet => new CommandMenuCommand(
               R("CreateNewMenu_Title"),
               R("CreateNewMenu_Cancel"),
               new CommandMenuCommandItem(R("CreateNewMenu_ServiceRequest"), CreateServiceRequestCmd),
               new CommandMenuCommandItem(R("AuditPointPage_CopyAuditPoint"), CopyAuditPointCmd),
               new CommandMenuCommandItem(R("CreateNewMenu_LongTermPlanAction"), CreateLongtermPlanningCmd)
            );

        public ICommand CreateLongtermPlanningCmd => new GMAsyncCommand(async () => { await OpenLongTermPlanning(); }, () => true);

        public ICommand CreateServiceRequestCmd => new GMAsyncCommand(async () => { await OpenServiceRequestCreatePage(); }, () => true);
        /// <summary>
        /// Enabled only with network access. CopyAuditPoint checks this again because the state can
        /// change before it runs.
        /// </summary>
        public ICommand CopyAuditPointCmd => new GMAsyncCommand(async () => { await CopyAuditPoint(); }, () => Connectivity.NetworkAccess.IsConnected());

        private async Task OpenLongTermPlanning()
        {
            CreateKPPActionPageVM vm = await GetCreateKPPActionPageVM();
            await CoreMethods.PushPageModel<CreateKPPActionPageModel>(vm, false, false);
        }

        private async Task OpenServiceRequestCreatePage()
        {
            CreateServiceRequestVM vm = await GetCreateServiceRequestVm();
            await CoreMethods.PushPageModel<ServiceRequest.CreatePageModel>(vm, false, false);
        }

        /// <summary>
        /// Identifies the source point by its id, name, audit and group for the new action.
        /// </summary>
        private async Task<CreateKPPActionPageVM> GetCreateKPPActionPageVM()
        {
            CodedObjectVM codedObject = await GetCodedObject(Audit.CustomerId, Audit.CodedObjectId);
            return new CreateKPPActionPageVM()
            {
                CodedObject = codedObject,
                AuditPoint = new AuditPointIdentifier()
                {
                    Id = AuditPoint.Id,
                    Name = AuditPoint.Name,
                    AuditId = Audit.Id,
                    GroupId = AuditGroup.Id
                }
            };
        }

        /// <summary>
        /// Same point identifier as the long-term planning view model, used for a new service
        /// request.
        /// </summary>
        private async Task<CreateServiceRequestVM> GetCreateServiceRequestVm()
        {
            CodedObjectVM codedObject = await GetCodedObject(Audit.CustomerId, Audit.CodedObjectId);
            return new CreateServiceRequestVM()
            {
                CodedObject = codedObject,
                AuditPoint = new AuditPointIdentifier()
                {
                    Id = AuditPoint.Id,
                    Name = AuditPoint.Name,
                    AuditId = Audit.Id,
                    GroupId = AuditGroup.Id
                }
            };
        }

        /// <summary>
        /// Duplicates the point on the server while showing the busy state. It then opens a new
        /// page for the copy, which shares the same Audit and AuditGroup, through the app-wide
        /// navigation.
        /// </summary>
        private async Task CopyAuditPoint()
        {
            if (!Connectivity.NetworkAccess.IsConnected())
            {
                return;
            }

            using var __ = BusyBlock();

            var info = await repo.DuplicateAuditPoint(Audit.Id, AuditPoint.Id, Audit.CustomerId);

            var vm = new InitAuditPointPageModel()
            {
                Audit = Audit,
                AuditPoint = AuditPointVM.From(info),
                AuditGroup = AuditGroup
            };

            toaster.ShowToast(R("AuditPoint_Duplicated"));

            await App.CurrentApp.CoreMethods.PushPageModel<AuditPointPageModel>(vm);
        }

        #endregion

        #region dialogs

        /// <summary>
        /// Relies on CurrentPage being set. GetCodedObject checks this before calling it.
        /// </summary>
        private Task ShowNotFoundDialog()
        {
            return CurrentPage.DisplayAlert(
                R("NotificationsView_NotFoundDialog_Title"),
                R("NotificationsView_NotFoundDialog_Text"),
                R("NotificationsView_NotFoundDialog_Button"));
        }

        #endregion

    }
}

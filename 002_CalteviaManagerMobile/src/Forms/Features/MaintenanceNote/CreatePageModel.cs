/*
 * Drives a page for creating a maintenance note against the coded object handed to Init. Init
 * loads creation options for that object and its customer, decides whether a building must be
 * picked first, and fills the buildings, service areas and classifications. Picking a building
 * through BuildingSelectionComplete reloads the options for that building. Photos are added
 * through the document file list, which calls back into this class as its controller to show a
 * camera or gallery menu, convert the chosen file, confirm removal and show an image. Save checks
 * the inputs in a fixed order, posts one create model with the attached files, and closes the page
 * only on success.
 */
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Mobile.Core;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote
{
    public class CreatePageModel : ApplicationPageModel, IDocumentFileListController
    {
        public ICommand Close { get; set; }
        public ICommand Save { get; set; }

        public CodedObjectVM CodedObject { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Set only in Init. The photo predicates read this field each time they are called, so
        /// options loaded later for a building do not change them.
        /// </summary>
        private MaintenanceNoteCreationOptions options;

        public MaintenanceNoteCreationOptions Settings
        {
            get { return options; }
        }

        private bool serviceAreaRequired;


        private bool settingsAvailable;
        private bool photoTaken;
        private bool createAsFinished;
        private bool mustSelectBuilding;
        private bool userHasDocumentRights;

        /// <summary>
        /// Raises its change only when the value differs, so repeated UpdateSettings calls with the
        /// same flag notify nothing.
        /// </summary>
        public bool ServiceAreaRequired
        {
            get { return serviceAreaRequired; }
            set
            {
                if (value != serviceAreaRequired) {
                    serviceAreaRequired = value;
                    RaisePropertyChanged("ServiceAreaRequired");
                }
            }
        }

        private NameIdObject selectedServiceArea;

        /// <summary>
        /// Also notifies ServiceAreaDisplayName, because that text is derived from this value.
        /// </summary>
        public NameIdObject SelectedServiceArea
        {
            get { return selectedServiceArea; }
            set
            {
                selectedServiceArea = value;
                RaisePropertyChanged("SelectedServiceArea");
                RaisePropertyChanged("ServiceAreaDisplayName");
            }
        }

        public string ServiceAreaDisplayName
        {
            get { return SelectedServiceArea?.Name; }
        }


        private DateTime occurrenceDate = DateTime.Today;

        public DateTime OccurrenceDate
        {
            get { return occurrenceDate; }
            set
            {
                occurrenceDate = value;
                RaisePropertyChanged("OccurrenceDate");
            }
        }

        /// <summary>
        /// Also notifies IsMandatoryBuildingSelected, which depends on this flag.
        /// </summary>
        public bool SettingsAvailable
        {
            get { return settingsAvailable; }
            set
            {
                settingsAvailable = value;
                RaisePropertyChanged("SettingsAvailable");
                RaisePropertyChanged("IsMandatoryBuildingSelected");
            }
        }

        public bool PhotoTaken
        {
            get { return photoTaken; }
            set
            {
                photoTaken = value;
                RaisePropertyChanged("PhotoTaken");
            }
        }

        public bool CreateAsFinished
        {
            get { return createAsFinished; }
            set
            {
                createAsFinished = value;
                RaisePropertyChanged("CreateAsFinished");
            }
        }

        public bool MustSelectBuilding
        {
            get { return mustSelectBuilding; }
            set
            {
                if (value != mustSelectBuilding) {
                    mustSelectBuilding = value;
                    RaisePropertyChanged("MustSelectBuilding");
                    RaisePropertyChanged("IsMandatoryBuildingSelected");
                }
            }
        }

        public bool UserHasDocumentRights
        {
            get { return userHasDocumentRights; }
            set
            {
                userHasDocumentRights = value;
                RaisePropertyChanged("UserHasDocumentRights");
            }
        }

        /// <summary>
        /// True only with loaded settings and, when a building is mandatory, a chosen one. For
        /// example, SettingsAvailable true, MustSelectBuilding true and SelectedBuilding null give
        /// false; picking a building flips it to true.
        /// </summary>
        public bool IsMandatoryBuildingSelected
        {
            get { return SettingsAvailable && (!MustSelectBuilding || SelectedBuilding != null); }
        }

        private NameIdObject selectedBuilding;

        public NameIdObject SelectedBuilding
        {
            get { return selectedBuilding; }
            set
            {
                // Compares references, so assigning the same instance again raises nothing.
                if (selectedBuilding != value) {
                    selectedBuilding = value;
                    RaisePropertyChanged("SelectedBuilding");
                    RaisePropertyChanged("SelectedBuildingName");
                    RaisePropertyChanged("IsMandatoryBuildingSelected");
                }
            }
        }

        public string SelectedBuildingName
        {
            get { return selectedBuilding?.Name; }
        }

        /// <summary>
        /// Returns a new command on each read. It does nothing until a building is selected, then
        /// loads options for that building under the coded object's customer.
        /// </summary>
        public Command BuildingSelectionComplete
        {
            get
            {
                return new Command(async () => {
                    if (SelectedBuilding != null) {
                        using (BusyBlock()) {
                            var settings = await GetData(_ => repo.GetMaintenanceNoteCreationOptions(SelectedBuilding.Id, CodedObject.CustomerId), null, "MaintenanceNoteCreate_SettingsNotAvailable");
                            // A null result is treated as unavailable settings: SettingsAvailable
                            // goes off, which also makes IsMandatoryBuildingSelected false.
                            if (settings != null) {
                                // This replaces the visible settings, clearing the chosen service
                                // area; the options field still holds the ones loaded in Init, and
                                // Save checks ServiceAreaRequired from the updated settings.
                                UpdateSettings(settings, false);
                                toaster.ShowToast(R("ServiceRequest_Create_BuildingSettingsUpdated"));
                            } else
                                SettingsAvailable = false;
                        }
                    }
                });
            }
        }

        public BindableCollection<NameIdObject> Buildings { get; set; } = new BindableCollection<NameIdObject>();

        public BindableCollection<NameIdObject> ServiceAreas { get; set; } = new BindableCollection<NameIdObject>();

        public CreatePageModel(LocalRepository repo)
            : base(repo)
        {
            OccurrenceDate = DateTime.Today;
            Close = new Command(async () => {
                await CoreMethods.PopPageModel();
            });
            Save = new Command(CreateNewMaintenanceNote);
            // Passes this instance as the list's controller, so adding, removing and showing
            // images route back to the IDocumentFileListController methods below.
            Images = new DocumentFileListViewVM(this) { CanAddDocumentFile = true };
            SelectedClassifications = new GenericClassificationsVM();
        }

        /// <summary>
        /// Checks run in a fixed order: description, building, classifications, then service area.
        /// The first one that fails shows a toast and stops before any request is sent.
        /// </summary>
        private async void CreateNewMaintenanceNote()
        {
            if (string.IsNullOrWhiteSpace(Description)) {
                toaster.ShowToast(R("MaintenanceNote_Create_DescriptionRequired"));
                return;
            }

            if (MustSelectBuilding && SelectedBuilding == null) {
                toaster.ShowToast(R("ServiceRequest_Create_BuildingRequired"));
                return;
            }


            // IsValid reports a missing classification name through the out value, which fills the
            // placeholder of the localized message.
            string missingClassification = string.Empty;
            if (!SelectedClassifications.IsValid(out missingClassification)) {
                toaster.ShowToast(string.Format(R("GenericClassification_Is_Required"), missingClassification));
                return;
            }

            // This reads the service area requirement of the most recently loaded settings.
            if (ServiceAreaRequired && SelectedServiceArea == null) {
                toaster.ShowToast(R("MaintenanceNote_Create_ServiceAreaRequired"));
                return;
            }

            using (BusyBlock()) {
                // ObjectId prefers the chosen building over the coded object itself. Files are
                // sent only when the list has any; otherwise the field is null.
                var maintenanceNoteCreateModel = new MaintenanceNoteCreateModel() {
                    ServiceAreaId = SelectedServiceArea?.Id,
                    Description = Description,
                    ObjectId = SelectedBuilding?.Id ?? CodedObject.Id,
                    CodedObjectName = CodedObject.Name,
                    CustomerId = CodedObject.CustomerId,
                    OccurrenceDate = OccurrenceDate,
                    CreateAsFinished = CreateAsFinished,
                    SelectedClassifications = SelectedClassifications.GetValue(),
                    Files = Images?.HasDocumentFiles == true ? Images.DocumentFiles.Select(f => new DocumentFile() { FileName = f.FileName, FileType = f.FileType, Content = f.DocumentData }).ToList() : null
                };

                if (SelectedClassifications.ClassificationFields.Any()) {
                    maintenanceNoteCreateModel.SelectedClassifications = SelectedClassifications.GetValue();
                }

                // This text is kept when the exception carries no response body.
                string message = "Something went wrong";
                bool created = false;

                try {
                    await repo.CreateMaintenanceNote(maintenanceNoteCreateModel);
                    message = R("MaintenanceNote_Create_Success");
                    created = true;
                } catch (Exception e) {
                    message = GetApiMessageFromError(message, e);
                }

                toaster.ShowToast(message);

                // The refresh is queued and the page closes only after a successful save, so
                // after a failed save the entered data stays.
                if (!created)
                    return;

                QueueRefreshFromPreviousPage();

                await CoreMethods.PopPageModel();
            }
        }

        /// <summary>
        /// For example, a ResponseContent of {"error":"Closed"} yields Closed, and {"code":3} has
        /// no error token, so the whole body is returned. Without ResponseContent, the given
        /// fallback comes back unchanged.
        /// </summary>
        private string GetApiMessageFromError(string message, Exception e)
        {
            if (e.Data.Contains("ResponseContent")) {
                message = e.Data["ResponseContent"].ToString();
                // Parse throws on a body that is not a JSON object; the raw body is then kept.
                try {
                    var errorMessage = (string)Newtonsoft.Json.Linq.JObject.Parse(message).SelectToken("error");
                    if (errorMessage != null) {
                        message = errorMessage;
                    }
                } catch (Newtonsoft.Json.JsonReaderException) {
                }
            }
            return message;
        }

        /// <summary>
        /// Expects a CodedObjectVM. The photo predicates are assigned only after the options
        /// request has completed.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            CodedObject = initData as CodedObjectVM;

            options = await GetData(_ => repo.GetMaintenanceNoteCreationOptions(CodedObject.Id, CodedObject.CustomerId), null, "MaintenanceNoteCreate_SettingsNotAvailable");

            // Both read the options field at call time and require document rights, so with no
            // loaded options both yield false.
            CanTakePhoto = (object o) => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported && (options?.UserHasDocumentRights ?? false);
            CanPickPhoto = (object o) => CrossMedia.Current.IsPickPhotoSupported && (options?.UserHasDocumentRights ?? false);

            SettingsAvailable = options != null;

            if (!SettingsAvailable)
                return;

            // A building is mandatory only when the options allow only buildings and the object is
            // a facility. In that case classifications and service areas are skipped here and
            // loaded once a building is chosen.
            MustSelectBuilding = options.AllowedOnlyBuildings && CodedObject.Type == CodedObjectVMType.Facility;

            UpdateSettings(options, MustSelectBuilding);

            Buildings.AddRange(options.Buildings);
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // Records a visit to this detail page for the coded object under the maintenance notes
            // process each time the view appears.
            UsageLogging.LogDetailPage(CodedObject, Caltevia.Manager.Mobile.Model.Process.MaintenanceNotes, base.CurrentPage);
        }

        /// <summary>
        /// The service area requirement and document rights are always refreshed. With
        /// skipClassifications true, the service area list, its selection and the classification
        /// settings are left as they are.
        /// </summary>
        private void UpdateSettings(MaintenanceNoteCreationOptions options, bool skipClassifications)
        {
            ServiceAreaRequired = options.ServiceAreaRequired;
            UserHasDocumentRights = options.UserHasDocumentRights;

            if (!skipClassifications) {
                // The selection is cleared before the list, so it never points at an area that is
                // missing from the new list.
                SelectedServiceArea = null;
                ServiceAreas.Clear();
                SelectedClassifications.SetClassificationSettings(options.Classifications);
                ServiceAreas.AddRange(options.ServiceAreas);
            }
        }

        #region IDocumentFilesListController

        /// <summary>
        /// Built anew on each read: a titled menu with a cancel option and two entries, camera and
        /// gallery, each enabled by its predicate.
        /// </summary>
        public CommandMenu<MediaFile> ChoosePhotoAction
        {
            get
            {
                return new CommandMenu<MediaFile>(
                    R("MaintenanceNote_Create_SelectPhotoSource_Title"),
                    R("MaintenanceNote_Create_SelectPhotoSource_Cancel"),
                    new CommandMenuItem<MediaFile>(R("MaintenanceNote_Create_SelectPhotoSource_CameraSource"), TakePhoto, CanTakePhoto),
                    new CommandMenuItem<MediaFile>(R("MaintenanceNote_Create_SelectPhotoSource_GallerySource"), PickPhoto, CanPickPhoto));
            }
        }

        private Func<object, Task<MediaFile>> TakePhoto
        {
            get
            {
                // The parameter is the file list passed in from AddDocumentFile. The callback
                // stores the new-photo indicator scope task that AddDocumentFile ends later, and
                // camera shots use the photos/MaintenanceNotes folder.
                return parameter => (parameter as DocumentFileListViewVM).TakePhotoAction(this, "photos/MaintenanceNotes", s => newPhotoIndicatorScope = s);
            }
        }

        private Func<object, Task<MediaFile>> PickPhoto
        {
            get
            {
                // Works like TakePhoto but picks from the gallery and passes no folder.
                return parameter => (parameter as DocumentFileListViewVM).PickPhotoAction(this, s => newPhotoIndicatorScope = s);
            }
        }

        private Func<object, bool> CanTakePhoto;
        private Func<object, bool> CanPickPhoto;

        #endregion IDocumentFilesListController

        #region Files

        public DocumentFileListViewVM Images { get; private set; }
        public GenericClassificationsVM SelectedClassifications { get; private set; }

        #endregion Files

        #region IDocumentFileListController

        /// <summary>
        /// Written by the TakePhoto and PickPhoto callbacks and read in AddDocumentFile.
        /// </summary>
        private Task<utils.ScopeObject<DocumentFileListViewVM>> newPhotoIndicatorScope;

        /// <summary>
        /// Returns null when the menu yields no file, for example on cancel.
        /// </summary>
        public async Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender)
        {
            MediaFile file = await ChoosePhotoAction.ExecuteAsync(sender);
            DocumentFileVM documentFileVM = null;
            if (file != null) {
                // Converted as JPEG, and the media file is disposed only after its content has
                // been converted.
                documentFileVM = await file.ConvertToDocumentFileVM("image/jpeg", true);
                file.Dispose();
            }

            // Ends the new-photo indicator even when no file was chosen, so the indicator does not
            // stay on after a cancel.
            // Awaited, not waited on: the scope is made on this thread once its delay has passed.
            if (newPhotoIndicatorScope != null)
                (await newPhotoIndicatorScope)?.EndScope();

            return documentFileVM;
        }

        /// <summary>
        /// Only asks for confirmation; the answer, true for the OK button, is handed back to the
        /// caller.
        /// </summary>
        public Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            return CoreMethods.DisplayAlert(R("MaintenanceNote_Create_ConfirmRemoveImageTitle"), R("MaintenanceNote_Create_ConfirmRemoveImageQuestion"), R("MaintenanceNote_Create_ConfirmRemoveImageOK"), R("MaintenanceNote_Create_ConfirmRemoveImageCancel"));
        }

        /// <summary>
        /// Completes at once with null. The images here keep their bytes in DocumentData, which the
        /// save and ShowDocumentFile read directly.
        /// </summary>
        public Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            return Task.FromResult<byte[]>(null);
        }

        public Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM)
        {
            // Opens the viewer with the image bytes held in memory and the file name as its
            // description.
            return CoreMethods.PushPageModel<ImageViewerPageModel>(new ImageViewerPageModel() { ImageSource = imageVM.DocumentData, Description = imageVM.FileName });
        }

        #endregion IDocumentFileListController
    }
}

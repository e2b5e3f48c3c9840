/*
 * Drives a form that creates a service request for a coded object, optionally linked to an audit
 * point. Init reads the navigation data and loads service request settings for the object. Those
 * settings decide which pickers are shown and required, fill the picker lists and reporter
 * defaults, and can close the page when facilities are the only allowed target but a building was
 * opened. Confirming a building reloads settings for that building. Save checks the fields in a
 * fixed order and sends the request, including any photos, to the repository. Images is built with
 * this model as its controller, so adding, removing and showing photos go through the
 * IDocumentFileListController methods below.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Resources.Languages;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.utils;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public partial class CreatePage : CalteviaContentPage, IHaveVirtualNavigationBar
    {
    }

    public class CreatePageModel : ApplicationPageModel, IDocumentFileListController
    {
        /// <summary>
        /// Close and Save are created here because the view binds to them before Init has run.
        /// Images allows adding from the start, but the photo source predicates are only assigned
        /// in Init.
        /// </summary>
        public CreatePageModel(LocalRepository repo) : base(repo)
        {
            Close = new Command(
                async () => await CoreMethods.PopPageModel(false, true));

            Save = new GMAsyncCommand(CreateNewServiceRequest);

            Images = new DocumentFileListViewVM(this) { CanAddDocumentFile = true };
        }

        /// <summary>
        /// Checks run in a fixed order, and only the first failing one shows a toast; nothing is
        /// sent until all pass. The building, service area, advice type, urgency and cost center
        /// checks apply only when their flag is set. Name, email and phone are always required, and
        /// text that is only whitespace counts as missing.
        /// </summary>
        private async Task CreateNewServiceRequest()
        {
            if (string.IsNullOrWhiteSpace(ServiceRequestText))
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_ServiceRequestTextRequired));
                return;
            }

            if (MustSelectBuilding && SelectedBuilding is null)
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_BuildingRequired));
                return;
            }

            if (ServiceAreaRequired && SelectedServiceArea is null)
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_ServiceAreaRequired));
                return;
            }

            if (AdviceTypeRequired && SelectedAdviceType is null)
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_AdviceTypeRequired));
                return;
            }

            if (UrgencyRequired && SelectedUrgency is null)
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_UrgencyRequired));
                return;
            }

            if (string.IsNullOrWhiteSpace(CustomerName))
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_CustomerNameRequired));
                return;
            }

            if (string.IsNullOrWhiteSpace(CustomerEmail))
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_CustomerEmailRequired));
                return;
            }

            if (string.IsNullOrWhiteSpace(CustomerPhone))
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_CustomerPhoneRequired));
                return;
            }

            if (CostCenterRequired && SelectedCostCenter is null)
            {
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_CostCenterRequired));
                return;
            }

            // The busy scope covers the repository call and the navigation that follows. If
            // CreateServiceRequest throws, the success toast, the refresh and the pop are all
            // skipped.
            using (BusyBlock())
            {
                // ObjectId falls back to the coded object when no building was picked. Files is
                // null rather than an empty list when there are no photos, and both audit ids are
                // null without an audit point.
                await repo.CreateServiceRequest(new ServiceRequestCreateModel
                {
                    AdviceTypeId = SelectedAdviceType?.Id,
                    ServiceAreaId = SelectedServiceArea?.Id,
                    UrgencyId = SelectedUrgency?.Id,
                    Description = ServiceRequestText,
                    ObjectId = SelectedBuilding?.Id ?? CodedObject.Id,
                    CodedObjectName = CodedObject.Name,
                    CustomerId = CodedObject.CustomerId,
                    Files = Images == null || !Images.HasDocumentFiles
                        ? null
                        : Images.DocumentFiles.Select(f => new DocumentFile
                        {
                            FileName = f.FileName,
                            FileType = f.FileType,
                            Content = f.DocumentData,
                        }).ToList(),
                    Customer = new ServiceRequestCustomer
                    {
                        Name = CustomerName,
                        Email = CustomerEmail,
                        Phone = CustomerPhone,
                        CostCenterId = SelectedCostCenter?.Id
                    },
                    AuditPointId = AuditPoint?.Id,
                    AuditId = AuditPoint?.AuditId
                });
                // Success is reported only after the repository call has completed. The previous
                // page is then queued for a refresh before this page is popped.
                toaster.ShowToast(R(StringResources.ServiceRequest_Create_CreateOK));
                QueueRefreshFromPreviousPage(false);
                await CoreMethods.PopPageModel(false, true);
            }
        }

        /// <summary>
        /// The setter also raises IsMandatoryBuildingSelected because that value is computed from
        /// this flag. It raises both notifications even when the value has not changed.
        /// </summary>
        public bool SettingsAvailable
        {
            get => settingsAvailable;
            set
            {
                settingsAvailable = value;
                RaisePropertyChanged(nameof(SettingsAvailable));
                RaisePropertyChanged(nameof(IsMandatoryBuildingSelected));
            }
        }

        /// <summary>
        /// initData must be a CreateServiceRequestVM with a CodedObject. The method is async void,
        /// so its caller does not wait for it, and the settings finish loading after Init has
        /// returned.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            var scrObj = initData as CreateServiceRequestVM;
            CodedObject = scrObj.CodedObject;
            if (scrObj.AuditPoint != null)
            {
                AuditPoint = scrObj.AuditPoint;
                AuditPointHasValue = true;
            }

            // Both predicates ask the media plugin each time they are evaluated. The camera entry
            // needs a camera that is present and photo taking that is supported, while the gallery
            // entry needs only picking support.
            CanTakePhoto = o =>
                Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current
                    .IsTakePhotoSupported;

            CanPickPhoto = o => Plugin.Media.CrossMedia.Current.IsPickPhotoSupported;

            // A null result means the settings could not be loaded. SettingsAvailable then stays
            // false, IsMandatoryBuildingSelected stays false, and the pickers remain empty.
            var settings = await GetData(
                _ => repo.GetServiceRequestSettings(CodedObject.Id, CodedObject.CustomerId),
                null, StringResources.ServiceRequestCreate_SettingsNotAvailable
                );
            SettingsAvailable = settings != null;
            if (settings != null)
            {
                InitializeSettings(settings);
            }
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            // Each appearance of the page logs a detail page view for the coded object.
            UsageLogging.LogDetailPage(CodedObject, Process.ServiceRequests, CurrentPage);
        }

        /// <summary>
        /// MustSelectBuilding is true only when the settings restrict requests to buildings and the
        /// opened object is a facility. In the reverse case, a facility-only rule on a building,
        /// the user is alerted and the page is popped. The method still goes on to apply the
        /// settings after that pop.
        /// </summary>
        private async void InitializeSettings(ServiceRequestSettings settings)
        {
            MustSelectBuilding = settings.RequestsAllowedForObjectType ==
                                 AllowedObjectTypesForServiceRequest.Building &&
                                 CodedObject.Type == CodedObjectVMType.Facility;

            if (settings.RequestsAllowedForObjectType == AllowedObjectTypesForServiceRequest.Facility &&
                CodedObject.Type == CodedObjectVMType.Building)
            {
                await CoreMethods.DisplayAlert(
                    R(StringResources.ServiceRequestCreate_FacilityOnly_Title),
                    R(StringResources.ServiceRequestCreate_FacilityOnly_Message),
                    R(StringResources.ServiceRequestCreate_FacilityOnly_Cancel));
                await CoreMethods.PopPageModel(false, true);
            }

            // Passing MustSelectBuilding as skipPickerItems leaves the picker lists empty while a
            // building still has to be chosen. Only the visibility and required flags and the
            // reporter defaults are applied; the lists are filled once BuildingSelectionComplete
            // loads that building's settings.
            UpdateSettings(settings, MustSelectBuilding);
            // Buildings is only appended to here and is never cleared. It is filled from the
            // object's initial settings, not from a building's settings.
            Buildings.AddRange(settings.Buildings);
        }

        /// <summary>
        /// When the pickers are rebuilt, the selections are cleared first, so no choice from an
        /// earlier building's settings remains. The reporter fields are always overwritten with the
        /// defaults, which replaces anything the user has already typed.
        /// </summary>
        private void UpdateSettings(ServiceRequestSettings settings, bool skipPickerItems = false)
        {
            if (!skipPickerItems)
            {
                SelectedUrgency = null;
                SelectedAdviceType = null;
                SelectedServiceArea = null;
                SelectedCostCenter = null;

                Urgencies.Clear();
                AdviceTypes.Clear();
                ServiceAreas.Clear();
                CostCenters.Clear();

                Urgencies.AddRange(settings.Urgencies);
                AdviceTypes.AddRange(settings.AdviceTypes);
                ServiceAreas.AddRange(settings.ServiceAreas);
                CostCenters.AddRange(settings.CostCenters);
            }

            AdviceTypeVisible = settings.AdviceTypeEnabled;
            AdviceTypeRequired = settings.AdviceTypeRequired;
            ServiceAreaVisible = settings.ServiceAreaEnabled;
            ServiceAreaRequired = settings.ServiceAreaRequired;
            UrgencyVisible = settings.UrgencyEnabled;
            UrgencyRequired = settings.UrgencyRequired;
            CostCenterEnabled = settings.CostCenterEnabled;
            CostCenterRequired = settings.CostCenterRequired;
            CustomerName = settings.DefaultReporterName;
            CustomerPhone = settings.DefaultReporterPhone;
            CustomerEmail = settings.DefaultReporterEmail;
        }

        /// <summary>
        /// Each selection setter also raises its matching Name property so the picker label
        /// updates. It raises nothing when the same object is assigned again.
        /// </summary>
        public NameIdObject SelectedServiceArea
        {
            get => selectedServiceArea;
            set
            {
                if (selectedServiceArea != value)
                {
                    selectedServiceArea = value;
                    RaisePropertyChanged(nameof(SelectedServiceArea));
                    RaisePropertyChanged(nameof(SelectedServiceAreaName));
                }
            }
        }

        public string SelectedServiceAreaName => SelectedServiceArea?.Name;

        public bool CostCenterEnabled
        {
            get => costCenterEnabled;
            set
            {
                if (value == costCenterEnabled)
                {
                    return;
                }

                costCenterEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool CostCenterRequired
        {
            get => costCenterRequired;
            set
            {
                if (value == costCenterRequired)
                {
                    return;
                }

                costCenterRequired = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedCostCenterName => selectedCostCenter?.Name;

        public NameIdObject SelectedCostCenter
        {
            get => selectedCostCenter;
            set
            {
                if (selectedCostCenter != value)
                {
                    selectedCostCenter = value;
                    RaisePropertyChanged(nameof(SelectedCostCenter));
                    RaisePropertyChanged(nameof(SelectedCostCenterName));
                }
            }
        }

        public NameIdObject SelectedAdviceType
        {
            get => selectedAdviceType;
            set
            {
                if (selectedAdviceType != value)
                {
                    selectedAdviceType = value;
                    RaisePropertyChanged(nameof(SelectedAdviceType));
                    RaisePropertyChanged(nameof(SelectedAdviceTypeName));
                }
            }
        }

        public string SelectedAdviceTypeName => selectedAdviceType?.Name;

        public NameIdObject SelectedUrgency
        {
            get => selectedUrgency;
            set
            {
                if (selectedUrgency != value)
                {
                    selectedUrgency = value;
                    RaisePropertyChanged(nameof(SelectedUrgency));
                    RaisePropertyChanged(nameof(SelectedUrgencyName));
                }
            }
        }

        public string SelectedUrgencyName => selectedUrgency?.Name;

        /// <summary>
        /// Besides its name, the setter raises IsMandatoryBuildingSelected. Picking a building does
        /// not reload settings by itself; that happens in BuildingSelectionComplete.
        /// </summary>
        public NameIdObject SelectedBuilding
        {
            get => selectedBuilding;
            set
            {
                if (selectedBuilding != value)
                {
                    selectedBuilding = value;
                    RaisePropertyChanged(nameof(SelectedBuilding));
                    RaisePropertyChanged(nameof(SelectedBuildingName));
                    RaisePropertyChanged(nameof(IsMandatoryBuildingSelected));
                }
            }
        }

        public string SelectedBuildingName => selectedBuilding?.Name;

        public bool ServiceAreaRequired
        {
            get => serviceAreaRequired;
            set
            {
                if (value == serviceAreaRequired)
                {
                    return;
                }

                serviceAreaRequired = value;
                RaisePropertyChanged();
            }
        }

        public bool AdviceTypeRequired
        {
            get => adviceTypeRequired;
            set
            {
                if (value == adviceTypeRequired)
                {
                    return;
                }

                adviceTypeRequired = value;
                RaisePropertyChanged();
            }
        }

        public bool UrgencyRequired
        {
            get => urgencyRequired;
            set
            {
                if (value == urgencyRequired)
                {
                    return;
                }

                urgencyRequired = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The customer fields raise a change notification on every assignment, including the
        /// defaults applied by UpdateSettings.
        /// </summary>
        public string CustomerName
        {
            get => customerName;
            set
            {
                customerName = value;
                RaisePropertyChanged();
            }
        }

        public string CustomerPhone
        {
            get => customerPhone;
            set
            {
                customerPhone = value;
                RaisePropertyChanged();
            }
        }

        public string CustomerEmail
        {
            get => customerEmail;
            set
            {
                customerEmail = value;
                RaisePropertyChanged();
            }
        }

        public BindableCollection<NameIdObject> Urgencies { get; set; } =
            new BindableCollection<NameIdObject>();

        public BindableCollection<NameIdObject> AdviceTypes { get; set; } =
            new BindableCollection<NameIdObject>();

        public BindableCollection<NameIdObject> ServiceAreas { get; set; } =
            new BindableCollection<NameIdObject>();

        public BindableCollection<NameIdObject> Buildings { get; set; } =
            new BindableCollection<NameIdObject>();
        
        public BindableCollection<NameIdObject> CostCenters { get; set; } =
            new BindableCollection<NameIdObject>();

        /// <summary>
        /// CodedObject is set in Init and read by save, logging and the image viewer, so it must be
        /// set before any of those run.
        /// </summary>
        public CodedObjectVM CodedObject { get; set; }
        public AuditPointIdentifier AuditPoint { get; set; }
        /// <summary>
        /// This is set to true only in Init, when the navigation data carries an audit point, and
        /// it is never reset.
        /// </summary>
        public bool AuditPointHasValue { get; set; }
        public ICommand Close { get; set; }
        public ICommand Save { get; set; }

        public bool AdviceTypeVisible
        {
            get => adviceTypeVisible;
            set
            {
                if (value == adviceTypeVisible)
                {
                    return;
                }

                adviceTypeVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool ServiceAreaVisible
        {
            get => serviceAreaVisible;
            set
            {
                if (value == serviceAreaVisible)
                {
                    return;
                }

                serviceAreaVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool UrgencyVisible
        {
            get => urgencyVisible;
            set
            {
                if (value == urgencyVisible)
                {
                    return;
                }

                urgencyVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is a plain auto-property that raises no notification. It is read only when Save
        /// runs its checks.
        /// </summary>
        public string ServiceRequestText { get; set; }

        public bool MustSelectBuilding
        {
            get => mustSelectBuilding;
            set
            {
                if (value != mustSelectBuilding)
                {
                    mustSelectBuilding = value;
                    RaisePropertyChanged(nameof(MustSelectBuilding));
                    RaisePropertyChanged(nameof(IsMandatoryBuildingSelected));
                }
            }
        }

        /// <summary>
        /// Worked cases: when settings are not loaded, the result is false. When a building must be
        /// selected and none is, the result is false, and picking one makes it true. When no
        /// building is required, the result is true as soon as settings are loaded.
        /// </summary>
        public bool IsMandatoryBuildingSelected => SettingsAvailable && (!MustSelectBuilding || SelectedBuilding != null);

        private bool adviceTypeRequired;
        private bool adviceTypeVisible;
        private bool serviceAreaRequired;
        private bool serviceAreaVisible;
        private bool urgencyRequired;
        private bool urgencyVisible;
        private bool costCenterEnabled;
        private bool costCenterRequired;
        private NameIdObject selectedServiceArea;
        private NameIdObject selectedAdviceType;
        private NameIdObject selectedUrgency;
        private NameIdObject selectedBuilding;
        private NameIdObject selectedCostCenter;
        private string customerName;
        private string customerPhone;
        private string customerEmail;
        private bool settingsAvailable;
        private bool mustSelectBuilding;

        /// <summary>
        /// Each read of this property returns a new Command. With no building selected it does
        /// nothing. Otherwise it loads that building's settings and rebuilds the pickers, whose
        /// selections are cleared; on failure it sets SettingsAvailable to false.
        /// MustSelectBuilding is not recomputed from these settings.
        /// </summary>
        public Command BuildingSelectionComplete => new Command(async () =>
        {
            if (SelectedBuilding != null)
            {
                using (BusyBlock())
                {
                    var settings = await GetData(
                        _ => repo.GetServiceRequestSettings(SelectedBuilding.Id, CodedObject.CustomerId),
                        null, StringResources.ServiceRequestCreate_SettingsNotAvailable
                        );

                    if (settings != null)
                    {
                        SettingsAvailable = true;
                        UpdateSettings(settings);
                        toaster.ShowToast(R(StringResources.ServiceRequest_Create_BuildingSettingsUpdated));
                    }
                    else
                    {
                        SettingsAvailable = false;
                    }
                }
            }
        });

        /// <summary>
        /// The parameter must be the DocumentFileListViewVM passed to the menu. The callback stores
        /// the indicator scope task that AddDocumentFile ends later, and photos are taken into the
        /// "photos/ServiceRequests" folder.
        /// </summary>
        private Func<object, Task<MediaFile>> TakePhoto => parameter => 
            (parameter as DocumentFileListViewVM).TakePhotoAction(this, "photos/ServiceRequests", t => newPhotoIndicatorScope = t);

        private Func<object, Task<MediaFile>> PickPhoto => parameter => 
            (parameter as DocumentFileListViewVM).PickPhotoAction(this, t => newPhotoIndicatorScope = t);

        /// <summary>
        /// A new menu is built on every read. It has a camera entry and a gallery entry, and each
        /// is gated by its predicate from Init.
        /// </summary>
        private CommandMenu<MediaFile> ChoosePhotoAction => new CommandMenu<MediaFile>(
            R(StringResources.ServiceRequest_Create_SelectPhotoSource_Title),
            R(StringResources.ServiceRequest_Create_SelectPhotoSource_Cancel),
            new CommandMenuItem<MediaFile>(
                R(StringResources.ServiceRequest_Create_SelectPhotoSource_CameraSource),
                TakePhoto,
                CanTakePhoto),
            new CommandMenuItem<MediaFile>(
                R(StringResources.ServiceRequest_Create_SelectPhotoSource_GallerySource),
                PickPhoto,
                CanPickPhoto));

        public DocumentFileListViewVM Images { get; private set; }

        /// <summary>
        /// Both predicates are assigned in Init and stay null until then.
        /// </summary>
        Func<object, bool> CanTakePhoto;
        Func<object, bool> CanPickPhoto;

        /// <summary>
        /// The result is null when the user cancels the menu. A chosen photo is converted into an
        /// in-memory JPEG DocumentFileVM, and its MediaFile is disposed once the conversion is
        /// done.
        /// </summary>
        public async Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender)
        {
            var image = await ChoosePhotoAction.ExecuteAsync(sender);
            var imageVm = (DocumentFileVM)null;
            if (image != null)
            {
                imageVm = await image.ConvertToDocumentFileVM("image/jpeg", true, true);
                image.Dispose();
            }
            // Awaited, not waited on: the scope is made on this thread once its delay has passed.
            if (newPhotoIndicatorScope != null)
                (await newPhotoIndicatorScope)?.EndScope();
            // The caller gets the new file's view model, or null when nothing was added.
            return imageVm;
        }

        /// <summary>
        /// The task's result is the user's answer to the confirmation dialog.
        /// </summary>
        public Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM) =>
            CoreMethods.DisplayAlert(
                R(StringResources.ServiceRequest_Create_ConfirmRemoveImageTitle),
                R(StringResources.ServiceRequest_Create_ConfirmRemoveImageQuestion),
                R(StringResources.ServiceRequest_Create_ConfirmRemoveImageOK),
                R(StringResources.ServiceRequest_Create_ConfirmRemoveImageCancel));

        /// <summary>
        /// This always completes with null, and no stored file is fetched.
        /// </summary>
        public Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM) => Task.FromResult<byte[]>(null);

        /// <summary>
        /// The viewer shows the data held in memory on the file view model, with the coded object's
        /// name as its caption.
        /// </summary>
        public Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM imageVM) => CoreMethods.PushPageModel(
            new Caltevia.Manager.Mobile.Features.ImageViewer.ImageViewerPageModel { ImageSource = imageVM.DocumentData, Description = CodedObject.Name });

        /// <summary>
        /// Holds the last indicator scope task handed back by the take or pick actions.
        /// AddDocumentFile awaits it and ends the scope.
        /// </summary>
        private Task<ScopeObject<DocumentFileListViewVM>> newPhotoIndicatorScope;
    }
}

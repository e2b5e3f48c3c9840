/*
 * Holds resource keys as string constants, so callers look texts up without spelling the keys.
 * Each constant's value is its own identifier through nameof, so ServiceRequest_Create_CreateOK
 * has the value "ServiceRequest_Create_CreateOK". Renaming a constant therefore changes the key,
 * which must still match an entry in the resources.
 */
namespace Caltevia.Manager.Mobile.Forms.Resources.Languages
{
    /// <summary>
    /// Resource keys of the app's texts (resources.resx), named for the callers that look them up.
    /// </summary>
    public static class StringResources
    {
        /// <summary>
        /// Keys for the required-field messages of request creation, one per field checked.
        /// </summary>
        public const string ServiceRequest_Create_ServiceRequestTextRequired = nameof(ServiceRequest_Create_ServiceRequestTextRequired);
        public const string ServiceRequest_Create_BuildingRequired = nameof(ServiceRequest_Create_BuildingRequired);
        public const string ServiceRequest_Create_ServiceAreaRequired = nameof(ServiceRequest_Create_ServiceAreaRequired);
        public const string ServiceRequest_Create_AdviceTypeRequired = nameof(ServiceRequest_Create_AdviceTypeRequired);
        public const string ServiceRequest_Create_UrgencyRequired = nameof(ServiceRequest_Create_UrgencyRequired);
        public const string ServiceRequest_Create_CustomerNameRequired = nameof(ServiceRequest_Create_CustomerNameRequired);
        public const string ServiceRequest_Create_CustomerEmailRequired = nameof(ServiceRequest_Create_CustomerEmailRequired);
        public const string ServiceRequest_Create_CustomerPhoneRequired = nameof(ServiceRequest_Create_CustomerPhoneRequired);
        public const string ServiceRequest_Create_CostCenterRequired = nameof(ServiceRequest_Create_CostCenterRequired);
        /// <summary>
        /// Key for the message shown after a request is created.
        /// </summary>
        public const string ServiceRequest_Create_CreateOK = nameof(ServiceRequest_Create_CreateOK);
        /// <summary>
        /// These keys lack the underscore after ServiceRequest; the values keep that spelling, so
        /// the resource entries must use it too.
        /// </summary>
        public const string ServiceRequestCreate_SettingsNotAvailable = nameof(ServiceRequestCreate_SettingsNotAvailable);
        public const string ServiceRequestCreate_FacilityOnly_Title = nameof(ServiceRequestCreate_FacilityOnly_Title);
        public const string ServiceRequestCreate_FacilityOnly_Message = nameof(ServiceRequestCreate_FacilityOnly_Message);
        public const string ServiceRequestCreate_FacilityOnly_Cancel = nameof(ServiceRequestCreate_FacilityOnly_Cancel);
        /// <summary>
        /// Back to the ServiceRequest_Create_ prefix.
        /// </summary>
        public const string ServiceRequest_Create_BuildingSettingsUpdated = nameof(ServiceRequest_Create_BuildingSettingsUpdated);
        /// <summary>
        /// Keys for the photo source choice: title, cancel and the two sources.
        /// </summary>
        public const string ServiceRequest_Create_SelectPhotoSource_Title = nameof(ServiceRequest_Create_SelectPhotoSource_Title);
        public const string ServiceRequest_Create_SelectPhotoSource_Cancel = nameof(ServiceRequest_Create_SelectPhotoSource_Cancel);
        public const string ServiceRequest_Create_SelectPhotoSource_CameraSource = nameof(ServiceRequest_Create_SelectPhotoSource_CameraSource);
        public const string ServiceRequest_Create_SelectPhotoSource_GallerySource = nameof(ServiceRequest_Create_SelectPhotoSource_GallerySource);
        /// <summary>
        /// Keys for confirming an image's removal: title, question and the two buttons.
        /// </summary>
        public const string ServiceRequest_Create_ConfirmRemoveImageTitle = nameof(ServiceRequest_Create_ConfirmRemoveImageTitle);
        public const string ServiceRequest_Create_ConfirmRemoveImageQuestion = nameof(ServiceRequest_Create_ConfirmRemoveImageQuestion);
        public const string ServiceRequest_Create_ConfirmRemoveImageOK = nameof(ServiceRequest_Create_ConfirmRemoveImageOK);
        public const string ServiceRequest_Create_ConfirmRemoveImageCancel = nameof(ServiceRequest_Create_ConfirmRemoveImageCancel);
    }
}

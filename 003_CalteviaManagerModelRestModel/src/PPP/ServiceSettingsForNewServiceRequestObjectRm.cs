/*
 * Settings and text for the form that creates a new service request for an object. The constructor
 * copies every member of ServiceSettingsForObjectRm from an existing instance. The members added
 * here supply titles, validation messages, privacy and cookie texts, file-upload texts and the
 * coded object. FileUploadTexts, defined in this file, groups the upload control's labels and
 * accepted type lists. The only constructor takes a source object, so code that must build the
 * type with no arguments cannot create it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceSettingsForNewServiceRequestObjectRm : ServiceSettingsForObjectRm
    {
        /// <summary>
        /// Copies each inherited setting from rm by plain assignment, so a null rm throws
        /// NullReferenceException on the first read. ServiceAreas, AdviceTypes, Urgencies,
        /// Buildings and CostCenters are List references, so rm and this instance share the same
        /// lists. A member later added to the base type stays at its default here unless a matching
        /// assignment is added.
        /// </summary>
        public ServiceSettingsForNewServiceRequestObjectRm(ServiceSettingsForObjectRm rm)
        {
            AdviceTypeRequired = rm.AdviceTypeRequired;
            AdviceTypeEnabled = rm.AdviceTypeEnabled;
            ServiceAreaRequired = rm.ServiceAreaRequired;
            ServiceAreaEnabled = rm.ServiceAreaEnabled;
            UrgencyRequired = rm.UrgencyRequired;
            UrgencyEnabled = rm.UrgencyEnabled;
            ServiceAreas = rm.ServiceAreas;
            AdviceTypes = rm.AdviceTypes;
            Urgencies = rm.Urgencies;
            IsCommentingMandatory = rm.IsCommentingMandatory;
            AllowedForObjectType = rm.AllowedForObjectType;
            CanFinishedServiceRequestBeReturnedToNew = rm.CanFinishedServiceRequestBeReturnedToNew;
            DefaultReporterName = rm.DefaultReporterName;
            DefaultReporterEmail = rm.DefaultReporterEmail;
            DefaultReporterPhone = rm.DefaultReporterPhone;
            Buildings = rm.Buildings;
            CostCenterEnabled = rm.CostCenterEnabled;
            CostCenterRequired = rm.CostCenterRequired;
            CostCenters = rm.CostCenters;
            IsAdditionalInfoVisible = rm.IsAdditionalInfoVisible;
            AdditionalInfoHeader = rm.AdditionalInfoHeader;
            AdditionalInfoHelp = rm.AdditionalInfoHelp;
            IsIncompleteDefinitions = rm.IsIncompleteDefinitions;
        }

        /// <summary>
        /// The constructor sets none of the members declared in this class, so every string here
        /// stays null until the caller assigns it after construction.
        /// </summary>
        [DataMember]
        public string SendButtonTitle { get; set; }

        [DataMember]
        public string WishToFollowUpThisMessageTitle { get; set; }
 
        [DataMember]
        public string RequestTitle { get; set; }

        [DataMember]
        public string EmailIsNotValid { get; set; }

        [DataMember]
        public string PhoneNumberIsNotValid { get; set; }

        [DataMember]
        public string IsMandatoryText { get; set; }

        [DataMember]
        public string FormTitle { get; set; }

        [DataMember]
        public string ContactInformationTitle { get; set; }
 
        [DataMember]
        public string RequestSubmittedSuccessfully { get; set; }
 
        [DataMember]
        public string DefaultNewServiceRequestPlaceHolder { get; set; }

        /// <summary>
        /// This flag sits beside DefaultNewServiceRequestPlaceHolder, and nothing in this type
        /// reads or acts on it.
        /// </summary>
        [DataMember]
        public bool UseDefaultNewServiceRequestPlaceHolder { get; set; }

        /// <summary>
        /// This nested contract stays null unless assigned; a client reading its texts must expect
        /// that.
        /// </summary>
        [DataMember]
        public FileUploadTexts FileUploadTexts { get; set; }
 
        [DataMember]
        public string UrgencyTitle { get; set; }

        [DataMember]
        public string ServiceAreaTitle { get; set; }
 
        [DataMember]
        public string DefaultReporterNameTitle { get; set; }
 
        [DataMember]
        public string DefaultReporterEmailTitle { get; set; }
 
        [DataMember]
        public string DefaultReporterPhoneTitle { get; set; }
 
        [DataMember]
        public string CostCenterTitle { get; set; }
 
        [DataMember]
        public string AdviceTypeTitle { get; set; }

        /// <summary>
        /// This is also left null by the constructor, even when rm carries building entries.
        /// </summary>
        [DataMember]
        public CodedObjectNameRm CodedObject { get; set; }

        [DataMember]
        public string ProductName { get; set; }
 
        [DataMember]
        public string PrivacyPolicyTitle { get; set; }

        [DataMember]
        public string PrivacyPolicyUrl { get; set; }
 
        [DataMember]
        public string LeaveAnotherServiceRequestText { get; set; }
 
        [DataMember]
        public string FieldContainsIllegalCharactersText { get; set; }
 
        [DataMember]
        public string CookieConsentText { get; set; }
 
        [DataMember]
        public string CookieConsentConfirm { get; set; }
 
        [DataMember]
        public string CookieConsentReadMore { get; set; }

        [DataMember]
        public string GoogleReCaptchaBranding { get; set; }
 
        [DataMember]
        public string TermsOfServiceTitle { get; set; }
 
        [DataMember]
        public string FieldMaxLengthText { get; set; }
 
        /// <summary>
        /// This is text sent next to the IsIncompleteDefinitions flag copied from the settings.
        /// </summary>
        [DataMember]
        public string IncompleteDefinitionsText { get; set; }

    }

    /// <summary>
    /// Labels and messages for a file upload control, plus the accepted image and file types as
    /// string arrays.
    /// </summary>
    [DataContract]
    public class FileUploadTexts
    {
        [DataMember]
        public string InfoText { get; set; }

        [DataMember]
        public string Cancel { get; set; }

        [DataMember]
        public string ClearSelectedFiles { get; set; }

        [DataMember]
        public string DropFilesHere { get; set; }

        [DataMember]
        public string HeaderStatusUploaded { get; set; }
 
        [DataMember]
        public string HeaderStatusUploading { get; set; }
 
        [DataMember]
        public string InvalidFileExtension { get; set; }
 
        [DataMember]
        public string InvalidFiles { get; set; }

        [DataMember]
        public string InvalidMaxFileSize { get; set; }

        [DataMember]
        public string InvalidMinFileSize { get; set; }

        [DataMember]
        public string Remove { get; set; }

        [DataMember]
        public string Retry { get; set; }

        [DataMember]
        public string Select { get; set; }

        [DataMember]
        public string UploadSelectedFiles { get; set; }

        [DataMember]
        public string Total { get; set; }

        [DataMember]
        public string Files { get; set; }

        [DataMember]
        public string MaximumFileCountText { get; set; }
 
        [DataMember]
        public string[] ImageTypeList { get; set; }
 
        [DataMember]
        public string[] FileTypeList { get; set; }
    }
}

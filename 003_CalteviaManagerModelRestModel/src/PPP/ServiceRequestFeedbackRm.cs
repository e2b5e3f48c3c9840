/*
 * Data contract for a service request feedback form. It holds the product name, finish date, the
 * questions to answer, whether feedback was already submitted and the coded object. The remaining
 * strings are text for titles, quality states, privacy policy, cookie consent, reCAPTCHA branding
 * and terms of service.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceRequestFeedbackRm
    {
        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public DateTime? ServiceRequestFinishedDate { get; set; }
 
        /// <summary>
        /// Each item carries a question id, a title and a nullable short value, the same shape the
        /// save contract uses for answers.
        /// </summary>
        [DataMember]
        public List<FeedbackQuestionRm> Questions { get; set; }

        [DataMember]
        public bool IsAlreadySubmitted { get; set; }
 
        /// <summary>
        /// From here on, every member except CodedObject is a plain string of text for the form.
        /// None of them is filled or checked in this type, so each stays null until assigned.
        /// </summary>
        [DataMember]
        public string SendButtonTitle { get; set; }

        [DataMember]
        public string RequestTitle { get; set; }
 
        [DataMember]
        public string FormTitle { get; set; }

        [DataMember]
        public CodedObjectNameRm CodedObject { get; set; }

        /// <summary>
        /// There are three separate quality-state texts, and nothing in this type ties any of them
        /// to a particular answer Value.
        /// </summary>
        [DataMember]
        public string AnswerQualityState1 { get; set; }
 
        [DataMember]
        public string AnswerQualityState2 { get; set; }
 
        [DataMember]
        public string AnswerQualityState3 { get; set; }
 
        [DataMember]
        public string AlreadySubmittedText { get; set; }
 
        [DataMember]
        public string ServiceRequestFinishedTitle { get; set; }
 
        [DataMember]
        public string PrivacyPolicyTitle { get; set; }

        /// <summary>
        /// This is a plain string with no format check, unlike a Uri-typed member would have.
        /// </summary>
        [DataMember]
        public string PrivacyPolicyUrl { get; set; }
 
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
        public string RequestText { get; set; }
 
        [DataMember]
        public string RequestSubmittedSuccessfully { get; set; }
    }
}

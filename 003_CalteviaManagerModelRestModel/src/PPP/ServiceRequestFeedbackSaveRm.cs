/*
 * Data contract for saving feedback. It sends the service request id and reuses the question
 * contract for each answer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceRequestFeedbackSaveRm
    {
        [DataMember]
        public long ServiceRequestId { get; set; }

        [DataMember]
        public List<FeedbackQuestionRm> Answers { get; set; }
        
    }
}

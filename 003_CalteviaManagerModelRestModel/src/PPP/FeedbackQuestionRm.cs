/*
 * Data contract for one feedback question, with its id, title and an optional short answer value.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class FeedbackQuestionRm
    {
        [DataMember]
        public long QuestionId { get; set; }
        
        [DataMember]
        public string Title { get; set; }
        
        [DataMember]
        public short? Value { get; set; }
    }
}

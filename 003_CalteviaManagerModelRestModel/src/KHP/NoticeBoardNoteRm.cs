/*
 * A notice-board entry with a header, text, an optional expiry and a highlight flag, tied to one
 * coded object.
 */
using System;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    [DataContract]
    public class NoticeBoardNoteRm
    {
        [DataMember]
        public long Id { set; get; }
        
        [DataMember]
        public string Header { set; get; }
        
        [DataMember]
        public string Note { set; get; }
        
        /// <summary>
        /// Nullable, so a note can have no expiry date.
        /// </summary>
        [DataMember]
        public DateTime? ExpirationDate { set; get; }
        
        [DataMember]
        public bool IsHighlighted { set; get; }
        
        [DataMember]
        public CodedObjectRm CodedObject { set; get; }
    }
}

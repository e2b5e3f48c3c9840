/*
 * Service request counts for a whole portfolio and for each object, held in a long-to-int
 * dictionary. Two empty subclasses give the open and under-progress counts their own contract
 * types while sharing these members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.LAP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class UnderProgressServiceRequestCountsRm : ServiceRequestCountsRm
    {
    }
    [DataContract]
    public class ServiceRequestCountsRm
    {
        [DataMember]
        public long CountForPortfolio { get; set; }
        
        [DataMember]
        public Dictionary<long, int> CountForObjects { get; set; }
    }
    [DataContract]
    public class OpenServiceRequestCountsRm : ServiceRequestCountsRm
    {
    }
}

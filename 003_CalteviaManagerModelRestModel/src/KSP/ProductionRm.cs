/*
 * Production entry identified by id, with flags telling whether it is on site and whether it is
 * renewable.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class ProductionRm
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public bool OnSiteProduction { get; set; }

        [DataMember]
        public bool Renewable { get; set; }
    }
}

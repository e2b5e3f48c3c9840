/*
 * Carries one service area with an optional parent, three on/off features (maintenance, use diary,
 * service), a name, a description and an optional role.
 */
using System; 

namespace Caltevia.Manager.Model.RestModel.Common
{
    public class ServiceAreaRm
    {
        public long ServiceAreaId { get; set; }
        public long? ParentId { get; set; }
        public bool IsMaintenance { get; set; }
        public bool UseDiary { get; set; }
        public bool Service { get; set; }
        /// <summary>
        /// Each start and stop time is nullable on its own, so either can be absent whatever its
        /// flag says.
        /// </summary>
        public DateTime? MaintenanceStart { get; set; }
        public DateTime? MaintenanceStop { get; set; }
        public DateTime? UseDiaryStart { get; set; }
        public DateTime? UseDiaryStop { get; set; }
        public DateTime? ServiceStart { get; set; }
        public DateTime? ServiceStop { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsMultiObjectServiceArea { get; set; }
        public long? ServiceAreaRoleId { get; set; }
    }
}

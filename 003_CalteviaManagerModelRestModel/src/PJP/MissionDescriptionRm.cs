/*
 * Plain model for a mission description, with identification, title and description text, active
 * and deleted flags, and optional reference and state values.
 */
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class MissionDescriptionRm
    {
        public long Id { get; set; }
        public bool Active { get; set; }
        public bool IsDeleted { get; set; }
        public long? ReferenceId { get; set; }
        public long? State { get; set; }
        public long MissionId { get; set; }
        public string Identification { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}

/*
 * Cached options for the note form: service areas and buildings, whether a service area is
 * required or only buildings are allowed, document rights, and classification settings in REST
 * form.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceNoteCreationOptions : Cacheable
    {
        public IList<NameIdObject> ServiceAreas { get; set; }

        public IList<NameIdObject> Buildings { get; set; }

        public bool ServiceAreaRequired { get; set; }

        public bool AllowedOnlyBuildings { get; set; }

        public bool UserHasDocumentRights { get; set; }

        public List<Caltevia.Manager.Model.RestModel.Common.ClassificationSettingRm> Classifications { get; set; }
    }
}

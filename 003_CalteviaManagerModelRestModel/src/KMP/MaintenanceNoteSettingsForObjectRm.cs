/*
 * Per-object settings a client reads before creating maintenance notes: whether category, service
 * area and costs apply, from which hierarchy level new notes are allowed, the service areas,
 * classifications and buildings to choose from, and whether the user has document rights.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class MaintenanceNoteSettingsForObjectRm
    {
        public bool IsCategoryRequired { get; set; }
        public bool IsCostsEnabled { get; set; }
        public bool IsServiceAreaRequired { get; set; }
        public AllowedForObjectTypeRm NewNotesAllowedFromHierarchyLevel { get; set; }
        public List<KeyValuePair<long, String>> ServiceAreas { get; set; }
        public List<ClassificationSettingRm> Classifications { get; set; }
        public bool UserHasDocumentRights { get; set; }
        public List<CodedObjectNameRm> Buildings { get; set; }

        /// <summary>
        /// Kept only for older callers; using it gives a compiler warning.
        /// </summary>
        [Obsolete("Use Classifications instead")]
        public List<KeyValuePair<long, String>> Categories { get; set; }
    }
}

/*
 * Detailed read view of one maintenance note, gathering its text, document count, object, service
 * area, latest comment and its author, who created and last updated it and when, its phase and
 * occurrence date, and its classifications.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class MaintenanceNoteDetailsRm
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public int DocumentCount { get; set; }

        /// <summary>
        /// Using this property gives callers a compiler warning; the Classifications list at the
        /// end of the class takes its place.
        /// </summary>
        [Obsolete("Use Classifications instead")]
        public IEnumerable<MaintenanceNoteCategoryRm> Categories { get; set; }
        public CodedObjectNameRm Object { get; set; }
        public ServiceAreaSimpleRm ServiceArea { get; set; }
        public string LastComment { get; set; }
        public PersonSimpleRm LastCommentBy { get; set; }

        public DateTime Created { get; set; }
        public PersonSimpleRm CreatedBy { get; set; }
        public DateTime Updated { get; set; }
        public PersonSimpleRm UpdatedBy { get; set; }
        public PhaseRm Phase { get; set; }
        /// <summary>
        /// Serialized as OccurenceDate, not the OccurrenceDate name used by the create, list and
        /// simple note models.
        /// </summary>
        public DateTime OccurenceDate { get; set; }
        public Guid? ClassificationInstanceId { get; set; }
        public IEnumerable<GenericClassificationRm> Classifications { get; set; }
    }
}

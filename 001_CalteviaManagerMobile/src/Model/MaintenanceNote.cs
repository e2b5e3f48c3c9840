/*
 * Cached maintenance note for an object: service area, creator, a summary of the latest comment,
 * the full comment list, images, classification values and an occurrence date.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceNote : Cacheable
    {
        /// <summary>
        /// Comments, Images and Classifications all start as empty lists; ObjectName can be set
        /// only from within the assembly.
        /// </summary>
        public MaintenanceNote()
        {
            this.Comments = new List<Comment>();
        }

        public long ObjectId { get; set; }
        public NameIdObject ServiceArea { get; set; }
        public string LastComment { get; set; }
        public string LastCommentAuthor { get; set; }
        public string UpdatedInfoBox { get; set; }
        public Person CreatedBy { get; set; }
        public List<Comment> Comments { get; set; }
        public List<Attachment> Images { get; set; } = new List<Attachment>();
        public List<ClassificationValue> Classifications { get; set; } = new List<ClassificationValue>();
        public DateTime? OccurrenceDate { get; set; }
        public string ObjectName { get; internal set; }
    }
}

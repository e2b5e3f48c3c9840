/*
 * Input for creating a maintenance note, with occurrence date, files and chosen classification
 * values.
 */
using Caltevia.Manager.Model.RestModel.Common;
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceNoteCreateModel : CodedObjectTaskCreateModel
    {
        public DateTime OccurrenceDate { get; set; }

        public ICollection<DocumentFile> Files { get; set; }

        private bool createAsFinished = false;
        /// <summary>
        /// Setting this also sets StatusForNewTask, true to Finished and false to New; a later
        /// direct change to StatusForNewTask does not change this flag.
        /// </summary>
        public bool CreateAsFinished
        {
            get => createAsFinished;
            set
            {
                createAsFinished = value;
                this.StatusForNewTask = createAsFinished ? Model.TaskStatus.Finished : TaskStatus.New;
            }
        }

        public ICollection<GenericClassificationValueRm> SelectedClassifications { get; set; }

        /// <summary>
        /// Goes through the setter, so a new note starts with status Finished.
        /// </summary>
        public MaintenanceNoteCreateModel()
        {
            this.CreateAsFinished = true;
        }
    }
}

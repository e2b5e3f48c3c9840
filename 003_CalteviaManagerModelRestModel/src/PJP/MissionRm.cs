/*
 * Maintenance mission belonging to a package, with its schedule held as cycle, month gap, year
 * gap, selected years and month, week and day strings, plus do-in-need settings, an authority
 * type, a state, working times and document flags. Most schedule values are nullable, so null
 * differs from zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class MissionRm
    {
        public Int64 Id { get; set; }
        /// <summary>
        /// Optional, unlike Id.
        /// </summary>
        public Int64? ReferenceId { get; set; }

        public Int64 PackageId { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than becoming false.
        /// </summary>
        public Boolean? Active { get; set; }
        public Boolean? Timed { get; set; }
        public Int64? MaintenanceCycle { get; set; }
        public Int64? MonthGapStart { get; set; }
        public Int64? MonthGapEnd { get; set; }

        public DateTime? DoInNeedDate { get; set; }
        public Int64? DoInNeedCycle { get; set; }
        
        public String Name { get; set; }
        public String CycleAndName { get; set; }
        public String Description { get; set; }

        /// <summary>
        /// Months are stored as one string, not as a collection; weeks and days below are stored
        /// the same way.
        /// </summary>
        public String MaintenanceMonths { get; set; }
        public DateTime? StartDate { get; set; }// to keep original start date
        public DateTime? EndDate { get; set; }// to keep original end date

        public Int64? YearGap { get; set; }
        public Int64? YearGapStart { get; set; }// to keep original start gap
        public Int64? MustDoneMonth { get; set; }//to specify the must done monthly in yearly gap
        public String SelectedYears { get; set; }

        public Int64? AuthorityTypeId { get; set; }

        public Int64? State { get; set; }// 1 = bookmarked and 2 = done and 0/NULL = normal
        public String MaintenanceWeeks { get; set; }
        public Int64? MonthlyDetailed { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is false.
        /// </summary>
        public Boolean DocumentRequired { get; set; }
        public Boolean ShowObjectDocument { get; set; }
        public Int64? WorkingTime { get; set; }
        public Int64? WorkingTimeAdjustment { get; set; }

        /// <summary>
        /// Read-only alias that always returns Id; with no setter, deserialization cannot set it,
        /// and serialization writes it out as a copy of Id.
        /// </summary>
        public Int64 DestinationId { get { return Id; } }
        public String MaintenanceDays { get; set; }
    }
}

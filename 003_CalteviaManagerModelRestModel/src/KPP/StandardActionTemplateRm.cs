using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Template a standard action was created from. The maintenance period is split into separate
    /// month and year parts rather than a single span. Nullable ProcedureClassID means the template
    /// may have no class, in which case ProcedureClassName may be empty as well.
    /// </summary>
    public class StandardActionTemplateRm
    {
        /// <summary>
        /// Id of the typeProcedure the standard has been created from.
        /// </summary>
        public Int64 TypeProcedureId { get; set; }

        /// <summary>
        /// The months in the creationperiod.
        /// </summary>
        public Int32 MaintenancePeriodMonths { get; set; }

        /// <summary>
        /// The years in the creationperiod.
        /// </summary>
        public Int32 MaintenancePeriodYears { get; set; }

        /// <summary>
        /// Bool indicating if the standard action is in use.
        /// </summary>
        public Boolean InUse { get; set; }

        /// <summary>
        /// Name of the action i.e. procedure name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// The pricing description of the action.
        /// </summary>
        public String PricingDescription { get; set; }

        /// <summary>
        /// Procedure class Id
        /// </summary>        
        public Int64? ProcedureClassID { get; set; }

        /// <summary>
        /// Name of the class
        /// </summary>
        public String ProcedureClassName { get; set; }

        /// <summary>
        /// Id of the typeProcedureCategory which the standard action is in.
        /// </summary>
        public Int64 TypeProcedureCategoryId { get; set; }

        /// <summary>
        /// Datetime the import has occured.
        /// </summary>
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Updating user name [Username]
        /// </summary>
        public String UpdatedBy { get; set; }

        /// <summary>
        /// Guid of the updating user.
        /// </summary>
        public Guid? UpdatedByGuid { get; set; }

        /// <summary>
        /// Boolean indicating if procedures has been created for the action.
        /// </summary>
        public bool IsProceduresCreated { get; set; }
    }
}

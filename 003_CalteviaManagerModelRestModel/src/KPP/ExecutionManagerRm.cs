using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Person assigned to carry out an action; only id and display name are carried.
    /// </summary>
    public class ExecutionManagerRm
    {
        #region Properties

        /// <summary>
        /// Id of the person
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Name of the person
        /// </summary>
        public String Name { get; set; }
        #endregion
    }
}

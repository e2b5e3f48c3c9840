namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Type of Procedure
    /// </summary>
    public enum ProcedureTypeRm : short
    {
        /// <summary>
        /// Backed by short; zero means the type was never set.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// User defined Procedure
        /// </summary>
        Procedure = 1,

        /// <summary>
        /// Standard action
        /// </summary>
        StandardAction = 2
    }
}

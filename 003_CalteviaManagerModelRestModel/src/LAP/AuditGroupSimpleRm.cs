namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// Id, code and name of an audit group.
    /// </summary>
    public class AuditGroupSimpleRm
    {
        /// <summary>
        /// AuditGroup.Dyn_id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// AuditGroup.Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// AuditGroup.Name
        /// </summary>
        public string Name { get; set; }
    }
}

namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// A selectable answer, with its grade.
    /// </summary>
    public class AuditAnswerRm
    {
        /// <summary>
        /// AuditAnswer.Answer_id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// AuditAnswer.Answer_txt
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// AuditAnswer.Grade (technical quality score)
        /// </summary>
        public int Grade { get; set; }
    }
}

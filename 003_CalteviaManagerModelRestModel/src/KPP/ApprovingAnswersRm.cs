using System;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Information about a certain answer to an approving process.
    /// </summary>
    public class ApprovingAnswersRm
    {

        /// <summary>
        /// Person who gave, or is expected to give, this answer.
        /// </summary>
        public PersonSimpleRm Person { get; set; }

        /// <summary>
        /// Reasoning given by the person.
        /// </summary>
        public String Reasoning { get; set; }

        /// <summary>
        /// Type of answer given by the person.
        /// </summary>
        public ApprovingAnswerTypeRm Answer { get; set; }

        /// <summary>
        /// The role which this person has in the current approving process.
        /// </summary>
        public ApprovalRoleRm Role { get; set; }

        /// <summary>
        /// DateTime when this answer has been given (or null if none has been given).
        /// </summary>
        public DateTime? AnsweredAt { get; set; }
    }
}

using System;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// A user with auditor rights, together with their name.
    /// </summary>
    public class AuditorRm
    {
        /// <summary>
        /// Guid of the user who has been given auditor rights
        /// </summary>
        public Guid UserGuid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

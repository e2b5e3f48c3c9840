namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    /// <summary>
    /// Who reported a service request or created a maintenance note, and how to reach them.
    /// </summary>
    public class TaskReporterDetailsVM
    {
        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public long? CostCenterId { get; set; }
    }
}

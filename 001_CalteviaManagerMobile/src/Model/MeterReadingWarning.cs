/*
 * A warning type and, optionally, the id of an existing reading.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MeterReadingWarning
    {
        public MeterReadingWarningType Type { get; set; }
        public long? ExistingReadingId { get; set; }
    }
}

/*
 * Outcome of a ping: a success flag and a transfer rate.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class PingResult
    {
        public bool Ok { get; set; }
        public long TransferRate { get; set; }
    }
}

/*
 * Gives the local clock shifted by a client-server offset that SetOffset can replace later; e.g.
 * an offset of +30 seconds makes GetTime return DateTime.Now plus 30 seconds.
 */
namespace Caltevia.Manager.Mobile.Services
{
    using System;

    public class TimeService
    {
        TimeSpan clientServerOffset;

        public TimeService(TimeSpan clientServerOffset)
        {
            this.clientServerOffset = clientServerOffset;
        }

        public void SetOffset(TimeSpan offset)
        {
            clientServerOffset = offset;
        }

        public DateTime GetTime()
        {
            return DateTime.Now.Add(clientServerOffset);
        }
    }
}

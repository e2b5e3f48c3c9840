/*
 * Cached set of meters with lookups by meter id or reading id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Model
{
    public class EnergyMeterList : Cacheable
    {
        public IList<EnergyMeter> Meters { get; set; }

        /// <summary>
        /// First meter with this id, or null; Meters must be set.
        /// </summary>
        public EnergyMeter FindMeterById(long meterId)
        {
            return this.Meters.FirstOrDefault(m => m.Id == meterId);
        }

        /// <summary>
        /// Checks only each meter's LastReading, not History; meters without a reading never match.
        /// </summary>
        public EnergyMeter FindMeterByReadingId(long readingId)
        {
            return this.Meters.FirstOrDefault(m => m.LastReading?.Id == readingId);
        }
    }
}

/*
 * A named meter with a night-rate flag, its latest reading and a reading history; History starts
 * empty while LastReading starts null.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class EnergyMeter
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool NightRate { get; set; }

        public EnergyMeterReading LastReading { get; set; }
        public List<EnergyMeterReading> History { get; set; }

        public EnergyMeter()
        {
            this.History = new List<EnergyMeterReading>();
        }
    }
}

/*
 * One meter reading: its id, reading date, value, and when and by whom it was last updated.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
    public class EnergyMeterReading
    {
        public long Id { get; set; }
        public DateTime ReadingDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }

        public double Value { get; set; }
    }
}

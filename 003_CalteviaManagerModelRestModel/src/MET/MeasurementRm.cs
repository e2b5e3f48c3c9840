/*
 * A reading value and its time, both optional; RawMeterReadingRm adds the object, log point and
 * measure point the reading belongs to.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.MET
{
    public class MeterReadingValuesRm
    {
        public System.DateTime? MeasureTime { get; set; } // measure_time
        public double? Value { get; set; } // value
    }

    /// <summary>
    /// Same fields as MeasurepointRm, plus the inherited time and value.
    /// </summary>
    public class RawMeterReadingRm : MeterReadingValuesRm
    {
        public Int64 ObjectId { get; set; }
        public string LogPointID { get; set; } // GUID as string
        public int MeasurePointId { get; set; }
    }
}

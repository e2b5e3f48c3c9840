/*
 * Identifies a measure point by object id, log point id and measure point number.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.MET
{
    public class MeasurepointRm
    {
        public Int64 ObjectId { get; set; }
        public string LogPointID { get; set; }
        public int MeasurePointId { get; set; }
    }
}

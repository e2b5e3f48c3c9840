/*
 * Raw measurements for one measure point, identified by object id, log point id and measure point
 * id.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.MET
{
    public class BulkRawDataResultRm
    {
        public long ObjectId { get; set; }
        public string LogPointID { get; set; }
        public int MeasurePointId { get; set; }
        public List<MeterReadingValuesRm> Measurements { get; set; }
    }
}

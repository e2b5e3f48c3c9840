/*
 * One entry in a service request's history: its type, phase, value text, who updated it and when,
 * and whether the requestor may see it.
 */
using System;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ServiceRequestHistoryRm
    {
        public long Id { get; set; }

        public HistoryItemTypeRm Type { get; set; }

        public ServiceRequestPhaseRm Phase { get; set; }

        public string Value { get; set; }

        public string UpdatedByName { get; set; }

        public DateTime UpdatedDate { get; set; }
        
        public bool IsNotVisibleToRequestor { get; set; }
    }
}

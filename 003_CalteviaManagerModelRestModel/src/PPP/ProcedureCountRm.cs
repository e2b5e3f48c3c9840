/*
 * Wraps a single integer count in a response object.
 */
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ProcedureCountRm
    {
        public int Count { get; set; }
    }
}

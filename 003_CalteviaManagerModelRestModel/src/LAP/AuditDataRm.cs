/*
 * One audit group, inheriting id, code and name, with its audit points and a memo.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditDataRm : AuditGroupSimpleRm
    {
        public IEnumerable<AuditPointDetailRm> AuditPoints { get; set; }
        public string Memo { get; set; }
    }
}

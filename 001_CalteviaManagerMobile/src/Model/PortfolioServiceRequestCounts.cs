/*
 * Cached service request counts: one total for the portfolio and one count per object id.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class PortfolioServiceRequestCounts : Cacheable
    {
        public long CountForPortfolio { get; set; }
        public Dictionary<long /*objectId*/, int /*count*/> CountForObjects { get; set; }
    }
}

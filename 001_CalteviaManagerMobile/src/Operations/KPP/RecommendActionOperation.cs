/*
 * Always passes recommend = true to RecommendationOperation, so the server gets a positive
 * recommendation for the given action, approving process and customer.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    public class RecommendActionOperation : RecommendationOperation
    {
        public RecommendActionOperation(long objectId, long actionId, long approvingProcessId,
            Guid customerId, string reason)
            : base(objectId, actionId, approvingProcessId, customerId, true, reason)
        {
        }
    }
}

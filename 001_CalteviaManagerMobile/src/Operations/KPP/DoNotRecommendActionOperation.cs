/*
 * Recommendation operation with the recommend flag fixed to false; the base takes that flag before
 * the reason.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
	public class DoNotRecommendActionOperation : RecommendationOperation
    {
		public DoNotRecommendActionOperation(long objectId, long actionId, long approvingProcessId, Guid customerId, string reason)
			: base(objectId, actionId, approvingProcessId, customerId, false, reason)
		{
		}
    }
}

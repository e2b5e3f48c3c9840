/*
 * Approval operation with the approved flag fixed to true; every other argument goes to the base
 * unchanged.
 */
using System;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
	public class ApproveActionOperation : ApprovalOperation
	{
		public ApproveActionOperation(long objectId, long actionId, long approvingProcessId, Guid customerId, string reason)
			: base(objectId, actionId, approvingProcessId, customerId, reason, true)
		{
		}
	}
}

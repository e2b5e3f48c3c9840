#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    /// <summary>
    /// Shared by approve and decline; the approved flag passed to the base selects which one.
    /// </summary>
    public class ApprovalOperation : LongTermPlanningActionOperation
    {
        public ApprovalOperation(long objectId, long actionId, long approvingProcessId, Guid customerId, string reason, bool approved)
            : base(objectId, actionId, approvingProcessId, customerId, reason, approved)
        {
        }

        protected override async Task ExecuteApiOperation(GMApiClient api)
        {
            await api.ApproveAction(ActionId, CustomerId, ApprovingProcessId, UserAction, Reason);
        }

        /// <summary>
        /// Reverses UpdateCachedCopy: an approver whose status was Complete or Waiting goes back to
        /// UserActionNeeded.
        /// </summary>
        protected override async Task RollbackCachedCopy(ObjectCache cache)
        {
            string statusKey = cache.CreateKeyForActionStatus(ActionId, CustomerId);
            await cache.UpdateCachedObject<ActionUserApproveStatus>(statusKey, st =>
            {
                // For approver,  if I was approving the action, it might become complete. If I am declining it, then the action would become declined but that will be handled somewhere else.
                if (st.Role == ActionParticipantRole.Approver)
                {
                    if (st.ExpectedAction == ApproveStatusExpectedAction.Complete || st.ExpectedAction == ApproveStatusExpectedAction.Waiting)
                        st.ExpectedAction = ApproveStatusExpectedAction.UserActionNeeded;
                }
                // False means only the status object changed, not the rest of the cache.
                return false;  // Return true if the cache itself was also modified
            });
        }

        /// <summary>
        /// An approver who still needed to act is marked Complete; other roles and states are left
        /// alone.
        /// </summary>
        protected override async Task UpdateCachedCopy(ObjectCache cache)
        {
            string statusKey = cache.CreateKeyForActionStatus(ActionId, CustomerId);
            await cache.UpdateCachedObject<ActionUserApproveStatus>(statusKey, st =>
            {
                if (st.Role == ActionParticipantRole.Approver)
                {
                    if (st.ExpectedAction == ApproveStatusExpectedAction.UserActionNeeded)
                        st.ExpectedAction = ApproveStatusExpectedAction.Complete;
                }
                return false; // Return true if the cache itself was also modified
            });
        }
    }
}
#pragma warning restore 1591

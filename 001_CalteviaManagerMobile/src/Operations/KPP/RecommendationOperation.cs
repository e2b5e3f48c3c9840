/*
 * Sends a recommendation decision through RecommendAction, with the recommend flag carried as
 * UserAction. The cached ActionUserApproveStatus changes only for the Advocator role. The update
 * moves UserActionNeeded to Complete, and the rollback moves Complete or Waiting back to
 * UserActionNeeded.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Cache;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    public class RecommendationOperation : LongTermPlanningActionOperation
    {
        public RecommendationOperation(long objectId, long actionId, long approvingProcessId,
            Guid customerId, bool recommend, string reason)
            : base(objectId, actionId, approvingProcessId, customerId, reason, recommend)
        {
        }

        protected override async Task ExecuteApiOperation(GMApiClient api)
        {
            await api.RecommendAction(ActionId, CustomerId, ApprovingProcessId, UserAction, Reason);
        }

        protected override async Task RollbackCachedCopy(ObjectCache cache)
        {
            var key = cache.CreateKeyForActionStatus(ActionId, CustomerId);

            await cache.UpdateCachedObject(key, (ActionUserApproveStatus st) =>
            {
                // Only the Advocator role is reverted; statuses for other roles are left as they
                // are.
                if (st.Role == ActionParticipantRole.Advocator)
                {
                    // The rollback also accepts Waiting, a state that UpdateCachedCopy itself
                    // never sets.
                    if (st.ExpectedAction == ApproveStatusExpectedAction.Complete ||
                        st.ExpectedAction == ApproveStatusExpectedAction.Waiting)
                    {
                        st.ExpectedAction = ApproveStatusExpectedAction.UserActionNeeded;
                    }
                }
                return false;
            });
        }

        protected override async Task UpdateCachedCopy(ObjectCache cache)
        {
            var key = cache.CreateKeyForActionStatus(ActionId, CustomerId);

            await cache.UpdateCachedObject(key, (ActionUserApproveStatus st) =>
            {
                if (st.Role == ActionParticipantRole.Advocator)
                {
                    // Only a status that is waiting for the user moves to Complete. For example,
                    // an Advocator status already at Waiting stays Waiting.
                    if (st.ExpectedAction == ApproveStatusExpectedAction.UserActionNeeded)
                    {
                        st.ExpectedAction = ApproveStatusExpectedAction.Complete;
                    }
                }
                return false;
            });
        }
    }
}

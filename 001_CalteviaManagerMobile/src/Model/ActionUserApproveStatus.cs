/*
 * Cacheable pair of a participant role and the action expected from the user.
 */
namespace Caltevia.Manager.Mobile.Model
{
	public class ActionUserApproveStatus : Cacheable
	{
		public ActionParticipantRole Role
		{
			get;
			set;
		}

		public ApproveStatusExpectedAction ExpectedAction
		{
			get;
			set;
		}
	}
}

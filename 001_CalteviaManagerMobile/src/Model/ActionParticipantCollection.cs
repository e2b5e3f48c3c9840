/*
 * Cacheable list of action participants, each with name, answer, role and reason; unlike
 * ActionCollection, the list starts null.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
	public class ActionParticipantCollection : Cacheable
	{
		public List<ActionParticipant> Participants { get; set; }
	}

	public class ActionParticipant
	{
		public string Name { get; set; }
		public ActionAnswerType Answer { get; set; }
		public ActionParticipantRole Role { get; set; }
		public string Reason { get; set; }
	}
}

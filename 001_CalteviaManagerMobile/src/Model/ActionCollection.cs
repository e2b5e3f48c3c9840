/*
 * Cacheable holder for a list of KPPAction items, created empty rather than null.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
	public class ActionCollection : Cacheable
	{
		public List<KPPAction> Actions { get; set; }

		public ActionCollection() : base()
		{
			Actions = new List<KPPAction>();
		}
	}
}

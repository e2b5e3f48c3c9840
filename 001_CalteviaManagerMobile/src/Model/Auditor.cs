/*
 * Holds a user's Guid together with a first and last name.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
	public class Auditor
	{
		public Guid UserGuid { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}
}

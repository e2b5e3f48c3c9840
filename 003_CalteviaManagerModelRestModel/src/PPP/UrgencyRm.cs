/*
 * Data contract for an urgency level, with its id, name and a numeric Order value.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.PPP
{
	[DataContract]
	public class UrgencyRm
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public long Order { get; set; }
	}
}

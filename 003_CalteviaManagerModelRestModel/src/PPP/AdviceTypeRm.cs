/*
 * Data contract that pairs an advice type's id with its name.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.PPP
{
	[DataContract]
	public class AdviceTypeRm
	{
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}

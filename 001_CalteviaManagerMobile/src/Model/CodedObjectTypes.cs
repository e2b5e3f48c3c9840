/*
 * Kinds of coded object. Building, not Undefined, is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
	public enum CodedObjectTypes
	{
		Building,
		Facility,
		Portfolio,
		Equipment,
		PrivatePortfolio,
		Undefined,
		Site
	}
}

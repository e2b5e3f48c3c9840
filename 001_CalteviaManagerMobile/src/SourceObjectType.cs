/*
 * Kinds of source object. Unknown is zero and the default.
 */
namespace Caltevia.Manager.Mobile
{
	public enum SourceObjectType
	{
		Unknown,
		Task,
		Meter,
		CodedObject,
		LongTermPlanningAction,
		Audit,
		AuditPoint
	}
}

/*
 * Tells a cache modification whether to throw or ignore a missing target.
 */
namespace Caltevia.Manager.Mobile.Cache
{
	public  enum NotFoundBehaviorEnum
	{
		ThrowOnNotFound,
		IgnoreNotFound
	}
}

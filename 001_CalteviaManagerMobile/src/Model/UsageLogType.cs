/*
 * Usage log event kinds numbered from 1, so default(UsageLogType), which is 0, matches no member.
 */
namespace Caltevia.Manager.Mobile.Model
{
	public enum UsageLogType
	{
		LogIn = 1,
		LogOff = 2,
		Resume = 3,
		Suspend = 4,
		ObjectSelection = 5,
		PortfolioSelection = 6,
		CustomerSelection = 7,
		PagePopup = 8,
		PageNotKnown = 9,
		PageError = 10,
		MobilePage = 11,
		MobileDetailPage = 12
	}
}

/*
 * Meter reading warnings. None is zero, so the default carries no warning.
 */
namespace Caltevia.Manager.Mobile.Model
{
	public enum MeterReadingWarningType
	{
		None,
		Previous,
		Next,
		PreviousAndNext,
		DateOverwrite,
		AlarmThreshold
	}
}

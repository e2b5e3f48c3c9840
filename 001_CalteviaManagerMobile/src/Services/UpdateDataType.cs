/*
 * Kinds of updated data. MeterReading is the only member.
 */
namespace Caltevia.Manager.Mobile.Services
{
	public enum UpdateDataType
	{
        MeterReading
	}
}

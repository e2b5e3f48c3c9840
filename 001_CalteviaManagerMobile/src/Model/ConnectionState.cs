/*
 * Connectivity levels. Offline is zero, so an unset value reads as offline.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum ConnectionState
    {
        Offline = 0,
        Online = 1,
		BadConnection = 2
    }
}

/*
 * Writes a single debug text message.
 */
namespace Caltevia.Manager.Mobile.Services
{
    public interface IDebugLogger
    {
        void Log( string message );
    }
}

/*
 * A request under construction that named header values can be added to.
 */
namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public interface IGMApiRequest
    {
        void AddHeader( string authorization, string value );
    }
}

/*
 * String key-value storage. Reads and writes are asynchronous, while removal is synchronous and
 * returns a bool.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Services
{
    public interface ISecureStorage
    {
        Task<string> GetAsync( string key );

        bool Remove( string key );

        Task SetAsync( string key, string value );
    }
}

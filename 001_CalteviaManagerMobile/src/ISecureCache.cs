/*
 * Async keyed secure storage: insert typed data, read it back as object that callers must cast,
 * invalidate one key, or clear everything.
 */
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile
{
    public interface ISecureCache
    {
        Task InsertToSecureStorage<T>(string key, T data);

        Task<object> GetObjectFromSecureStorage<T>(string key);

        Task InvalidateObjectFromSecureStorage(string key);

        Task ClearCache(bool persistAuthToken);
    }
}

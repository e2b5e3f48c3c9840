// Stand-in for Akavache.Sqlite3's SQLitePersistentBlobCache (package not served): only named, in
// LinkerPreserve, to keep the real one from being trimmed; the stores here live in memory.
namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache
    {
    }
}

using System;

namespace Caltevia.Manager.Mobile
{
    /// <summary>
    /// Referencing the SQLite blob cache type here keeps the linker from stripping it; the static
    /// constructor throws, so this class must never be touched at runtime.
    /// </summary>
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
        }
    }

    // Stripped down copy of linker control classes normally hold in the mono.android project.
    // Akavache requires that these attributes are avaialble also in .net core.
    // https://github.com/reactiveui/Akavache/issues/298
    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}

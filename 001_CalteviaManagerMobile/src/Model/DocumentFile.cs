/*
 * Name, type and raw byte content of a file, as carried in create models.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class DocumentFile
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
        public byte[] Content { get; set; }
    }
}

/*
 * Contract for saving attachment bytes under a unique id and file name, and for opening a document
 * file with an optional chooser title.
 */
namespace Caltevia.Manager.Mobile.Forms.Services
{
    public interface IAttachmentManager
    {
        string SaveAttachment(string uniqueId, string filename, byte[] contents);
        bool ShowDocumentFile(string filepath, string mimetype, string chooserTitle = "");
    }
}

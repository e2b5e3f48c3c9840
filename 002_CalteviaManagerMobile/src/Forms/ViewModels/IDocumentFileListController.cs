/*
 * Contract through which a document file list view model hands off adding, removing, loading and
 * showing files. Each call receives the list view model as sender, so one controller can serve
 * several lists.
 */
using System.Threading.Tasks;
using FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    public interface IDocumentFileListController
    {
        Task<DocumentFileVM> AddDocumentFile(DocumentFileListViewVM sender);
        /// <summary>
        /// Reports success as a bool; AddDocumentFile returns the new file view model instead.
        /// </summary>
        Task<bool> RemoveDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM);
        Task<byte[]> LoadDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM);
        Task ShowDocumentFile(DocumentFileListViewVM sender, DocumentFileVM documentFileVM);
    }
}

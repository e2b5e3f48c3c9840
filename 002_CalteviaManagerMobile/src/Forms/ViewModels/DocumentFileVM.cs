/*
 * Represents one document file in a list: its ids, name, MIME type, thumbnail bytes and full
 * document bytes, each raising a property change when set. The remove and tap commands are
 * assigned from within the assembly, and ProcessingFile lets callers mark the file as loading for
 * a scope. FromAttachment builds an instance from an attachment model.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Plugin.Media.Abstractions;
using System.Windows.Input;
using Plugin.Media;
using Caltevia.Manager.Mobile.utils;
using System.Net.Http;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Model;
namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public class DocumentFileVM : NotifyPropertyChangedVM
	{
		#region Properties
		private byte[] thumbnailData;
		private byte[] documentData;
		private long documentId;
		private long fileId;
		private string fileName;
		private string fileType;
		private bool canRemove;
		private bool isLoading;
		public long DocumentId { get => documentId;
			set {
				documentId = value;
				RaisePropertyChanged("DocumentId");
			}
		}

		public long FileId {
			get => fileId;
			set {
				fileId = value;
				RaisePropertyChanged("FileId");
			}
		}

		/// <summary>
		/// File name
		/// </summary>
		public string FileName { get => fileName;
			set {
				fileName = value;
				RaisePropertyChanged("FileName");
			}
		}

		public string FileType { get => fileType;
			set {
				fileType = value;
				RaisePropertyChanged("FileType");
			}
		}
		/// <summary>
		/// Display thumbnail
		/// </summary>
		public byte[] ThumbnailData {
			get => thumbnailData;
			set {
				thumbnailData = value;
				RaisePropertyChanged("ThumbnailData");
				// Thumbnail is computed from ThumbnailData, so its change is raised here as well.
				RaisePropertyChanged("Thumbnail");
			}
		}

		/// <summary>
		/// Display thumbnail if any
		/// </summary>
		public ImageSource Thumbnail {
			get {
				// Without a thumbnail, an image type (compared case-insensitively) falls back to
				// the full document bytes. For example, "image/PNG" with only DocumentData set
				// shows the document itself, while a PDF without a thumbnail shows nothing.
				byte[] data = ThumbnailData ?? ((fileType.ToLower().StartsWith("image/")) ? DocumentData : null);

				// The factory builds a new MemoryStream over the same bytes each time the image
				// source asks for a stream.
				return data == null ? null : ImageSource.FromStream(() => new MemoryStream(data));
			}
		}

		/// <summary>
		/// Document data, this is the realized document
		/// </summary>
		public byte[] DocumentData { get => documentData;
			set {
				documentData = value;
				RaisePropertyChanged("DocumentData");
			}
		}

		public bool CanRemoveDocumentFile { get => canRemove;
			set {
				canRemove = value;
				RaisePropertyChanged("CanRemoveDocumentFile");
			}
		}

		public bool IsLoading { get => isLoading;
			set {
				isLoading = value;
				RaisePropertyChanged("IsLoading");
			}
		}

		public ICommand RemoveDocumentFileCommand { get; internal set; }
		public ICommand ThumbnailTappedCommand { get; internal set; }

		#endregion

		/// <summary>
		/// Hands ScopeObject this file with an action that sets IsLoading to true and another that
		/// sets it back to false.
		/// </summary>
		internal ScopeObject<DocumentFileVM> ProcessingFile()
		{
			return new ScopeObject<DocumentFileVM>( this,
			   ( f ) => {
				   f.IsLoading = true;
			   },
			   ( f ) => {
				   f.IsLoading = false;
			   } );
		}

		public static DocumentFileVM FromAttachment( Attachment attachment , bool canRemove )
		{
			// The attachment's Content becomes the thumbnail bytes; DocumentData stays null until
			// it is loaded.
			return new DocumentFileVM() {
				CanRemoveDocumentFile = canRemove,
				ThumbnailData = attachment.Content,
				FileName = attachment.Name,
				FileId = attachment.FileId,
				FileType = attachment.MimeType,
				DocumentId = attachment.DocumentId
			};
		}
	}
}

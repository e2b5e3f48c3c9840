/*
 * Plain data holder for one document file: ids, name, MIME type and raw bytes.
 */
namespace Caltevia.Manager.Mobile.Model
{
	public class Attachment
	{
		public long DocumentId { get; set; }

		public long FileId { get; set; }

		public string Name { get; set; }

		public string MimeType { get; set; }

		public byte[] Content { get; set; }
	}
}

/*
 * Resizes image bytes to a width and height asynchronously. exactSize defaults to false.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IImageResizer
    {
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height, bool exactSize = false);
    }
}

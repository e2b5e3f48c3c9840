/*
 * Decodes image bytes into a bitmap, scales it to the requested width and re-encodes it as JPEG at
 * quality 100, returning the encoded bytes.
 */
using Android.Graphics;
using Caltevia.Manager.Mobile.Services;
using System.IO;
using System.Threading.Tasks;
namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class ImageResizer : IImageResizer
    {
        public async Task<byte[]> ResizeImage(byte[] imageData, float width, float height, bool exactSize = false)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            int resizedHeight;
            if (exactSize)
            {
                resizedHeight = (int)height;
            }
            else
            {
                // Keeps the aspect ratio and ignores height. Width 800 on a 1600x1200 image gives
                // 800 / 1600 * 1200 = 600, in float arithmetic because width is a float.
                resizedHeight = (int)(width / originalImage.Width * originalImage.Height);
            }

            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)resizedHeight, false);

            using (MemoryStream ms = new MemoryStream())
            {
                await resizedImage.CompressAsync(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }
    }
}

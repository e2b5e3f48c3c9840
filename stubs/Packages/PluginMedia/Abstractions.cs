// Stand-in for Plugin.Media.Abstractions (package not served): the media calls, the file handed back
// and the camera options, as the callers use them.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new read stream over the file on each call.</summary>
        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>The folder, relative to the app's media folder, the photo is saved in.</summary>
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }
    }
}

// Stand-in for Plugin.Media's CrossMedia and IMedia (package not served). A camera and a gallery are
// devices, so this one hands back the image file named by the host setting CALTEVIA_MEDIA_FILE, or
// null (the user cancelled) when it is not set.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileMedia();

        class FileMedia : IMedia
        {
            static string Source => Environment.GetEnvironmentVariable("CALTEVIA_MEDIA_FILE");

            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> PickPhotoAsync() => Task.FromResult(CopyOf(Source, "Pictures", null));

            /// <summary>The photo is stored as a copy at the options' Directory and Name under the temp folder.</summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
                Task.FromResult(CopyOf(Source, options?.Directory, options?.Name));

            // A copy, since callers may delete the file they get.
            static MediaFile CopyOf(string source, string directory, string name)
            {
                if (string.IsNullOrEmpty(source))
                    return null;
                var safe = (string part) => string.Concat(part.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                var folder = Path.Combine(new[] { Path.GetTempPath(), "caltevia-media" }
                    .Concat((directory ?? "").Split('/', '\\').Where(p => p.Length > 0).Select(safe)).ToArray());
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, string.IsNullOrEmpty(name) ? Guid.NewGuid() + Path.GetExtension(source) : safe(name));
                File.Copy(source, path, true);
                return new MediaFile(path);
            }
        }
    }
}

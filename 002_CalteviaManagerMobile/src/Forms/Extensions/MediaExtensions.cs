/*
 * Turns picked or captured media into resized byte arrays and handles runtime permission prompts.
 * Resizing goes through the platform IImageResizer resolved from DependencyService.
 * ConvertToDocumentFileVM uses it twice, producing an 800x600 document image and a 400x300
 * thumbnail. The permission helpers share AskPermission: it checks the status, requests it if
 * needed, and on refusal shows a localized alert from the page model before returning false.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Services;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class MediaExtensions
    {
        /// <summary>
        /// Copies the whole media stream into memory and returns it as one array.
        /// </summary>
        public static async Task<byte[]> ReadBytes(this MediaFile file)
        {
            using (var memoryStream = new MemoryStream())
            {
                await file.GetStream().CopyToAsync(memoryStream);

                return memoryStream.ToArray();
            }
        }

        public static Task<byte[]> ResizeImage(this byte[] image, int width = 800, int height = 600)
        {
            return DependencyService.Get<IImageResizer>().ResizeImage(image, width, height, false);
        }

        public static async Task<byte[]> ResizeImage(this MediaFile file, int width = 800, int height = 600)
        {
            // Reads the file's bytes again on every call, so ConvertToDocumentFileVM reads the
            // file twice.
            return await DependencyService.Get<IImageResizer>().ResizeImage(await file.ReadBytes(), width, height, false);
        }

        public static async Task<DocumentFileVM> ConvertToDocumentFileVM(this MediaFile file, string fileType, bool canRemoveFlag, bool deletePhysicalFileAfterConverion = false)
        {
            var result = new DocumentFileVM()
            {
                FileName = Path.GetFileName(file.Path),
                DocumentData = await file.ResizeImage(800, 600),
                ThumbnailData = await file.ResizeImage(400, 300),
                FileType = fileType,
                CanRemoveDocumentFile = canRemoveFlag
            };

            // The file is deleted only after both resizes have succeeded; if a resize throws, the
            // file stays on disk.
            if (deletePhysicalFileAfterConverion)
            {
                File.Delete(file.Path);
            }

            return result;
        }

        public static async Task<bool> AskCameraPermission(this ApplicationPageModel model)
        {
            // Storage permission is required before the camera. If storage is refused, its alert
            // is shown and the camera permission is never requested.
            if (!await model.AskStoragePermission()) return false;

            return await AskPermission<Permissions.Camera>(model, "Permission_Needed_Camera");
        }

        public static Task<bool> AskStoragePermission(this ApplicationPageModel model)
        {
            return AskPermission<Permissions.StorageWrite>(model, "Permission_Needed_Storage");
        }

        public static Task<bool> AskLocationPermission(this ApplicationPageModel model)
        {
            return AskPermission<Permissions.LocationWhenInUse>(model, "Permission_Needed_Location");
        }

        private static async Task<bool> AskPermission<T>(ApplicationPageModel model, string permissionRationaleMessageKey) where T : Permissions.BasePermission, new()
        {
            // Checking first means a permission that is already granted never triggers a request
            // prompt.
            var status = await Permissions.CheckStatusAsync<T>();

            if (status == PermissionStatus.Granted) return true;

            // We need this, permission wasn't granted so ask or display a message
            status = await Permissions.RequestAsync<T>();
            if (status == PermissionStatus.Granted) return true;

            // We cannot go ahead without the permission, display a message and return false
            await model.CoreMethods.DisplayAlert(model.R("Permission_Needed_Title"), model.R(permissionRationaleMessageKey), model.R("Permission_Needed_Button"));

            return false;
        }
    }
}

/*
 * Photo capture and photo picking for a document file list view model, with a loading placeholder
 * that appears only after a delay. ShowImageProcessingIndicator starts a timer. When the delay
 * ends, it resolves a ScopeObject built with two callbacks: one inserts the view model's
 * PlaceholderImage at the front of DocumentFiles and marks it loading, and the other clears the
 * flag and removes it. TakePhotoAction and PickPhotoAction check device support and permissions,
 * then pass that pending task to the caller through setScope before awaiting the media plugin.
 * Ending the scope is left to the caller.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.utils;
using Plugin.Media.Abstractions;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class DocumentListViewExtensions
    {
        /// <summary>
        /// Adds an image placeholder to the document files during a delay. Then removes the placeholder immediately
        /// when the operation has finished. Ofc only if the operation takes longer than the delay
        /// </summary>
        public static Task<ScopeObject<DocumentFileListViewVM>> ShowImageProcessingIndicator(this DocumentFileListViewVM vm, TimeSpan delay)
        {
            // The method returns this task at once, and the delay continuation completes it later.
            var taskSource = new TaskCompletionSource<ScopeObject<DocumentFileListViewVM>>();

            if (vm != null)
            {
                // The continuation runs on the caller's synchronization context, so the
                // placeholder is inserted there. TaskScheduler.FromCurrentSynchronizationContext
                // throws if the calling thread has no synchronization context.
                Task.Delay(delay).ContinueWith(task => taskSource.SetResult(AddNewImagePlaceholder(vm)), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // With a null view model the task completes at once with a scope that has no
                // callbacks, so callers handle both cases the same way.
                taskSource.SetResult(new ScopeObject<DocumentFileListViewVM>(vm, null, null));
            }

            return taskSource.Task;
        }

        private static ScopeObject<DocumentFileListViewVM> AddNewImagePlaceholder(DocumentFileListViewVM vm)
        {
            return new ScopeObject<DocumentFileListViewVM>(vm,
                _ =>
                {
                    // The Contains check keeps a single placeholder in the list, and
                    // HasDocumentFiles is only re-raised when the collection actually changed.
                    if (!vm.DocumentFiles.Contains(vm.PlaceholderImage))
                    {
                        vm.DocumentFiles.Insert(0, vm.PlaceholderImage);
                        vm.RaisePropertyChanged(nameof(vm.HasDocumentFiles));
                    }

                    vm.PlaceholderImage.IsLoading = true;
                },
                _ =>
                {
                    // This mirrors the first callback: the loading flag is always cleared, but
                    // removal and notification happen only if the placeholder is present.
                    vm.PlaceholderImage.IsLoading = false;

                    if (vm.DocumentFiles.Contains(vm.PlaceholderImage))
                    {
                        vm.DocumentFiles.Remove(vm.PlaceholderImage);
                        vm.RaisePropertyChanged(nameof(vm.HasDocumentFiles));
                    }
                });
        }

        /// <summary>
        /// Returns null when there is no camera, photo capture is unsupported, or permission is
        /// refused; a refusal also shows an alert. Otherwise it returns the plugin's captured file.
        /// </summary>
        public static async Task<MediaFile> TakePhotoAction(this DocumentFileListViewVM docListViewVM, ApplicationPageModel pageModel, string storageLocation, Action<Task<ScopeObject<DocumentFileListViewVM>>> setScope)
        {
            if (Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                if (!await pageModel.AskCameraPermission())
                {
                    await pageModel.CoreMethods.DisplayAlert(
                        pageModel.R("Permission_Denied_Title"),
                        pageModel.R("Permission_Denied_Camera"),
                        pageModel.R("Permission_Needed_Button"));

                    return null;
                }

                // The indicator task is handed over before the camera opens, with a one-second
                // delay, so the placeholder appears only if processing runs past that second.
                setScope?.Invoke(docListViewVM.ShowImageProcessingIndicator(TimeSpan.FromSeconds(1)));

                // The file name is a UTC timestamp down to milliseconds, formatted with the
                // invariant culture so the digits do not depend on the device locale.
                var options = new StoreCameraMediaOptions
                {
                    Directory = storageLocation,
                    Name = $"{DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture)}.jpg",
                    SaveToAlbum = true
                };
                
                return await Plugin.Media.CrossMedia.Current.TakePhotoAsync(options);
            }

            return null;
        }

        /// <summary>
        /// Follows the same flow as TakePhotoAction, but it checks only pick support and storage
        /// permission, and has no directory or name options.
        /// </summary>
        public static async Task<MediaFile> PickPhotoAction(this DocumentFileListViewVM docListViewVM, ApplicationPageModel pageModel, Action<Task<ScopeObject<DocumentFileListViewVM>>> setScope)
        {
            if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                if (!await pageModel.AskStoragePermission())
                {
                    await pageModel.CoreMethods.DisplayAlert(
                        pageModel.R("Permission_Denied_Title"),
                        pageModel.R("Permission_Denied_Storage"),
                        pageModel.R("Permission_Needed_Button"));

                    return null;
                }

                setScope?.Invoke(docListViewVM.ShowImageProcessingIndicator(TimeSpan.FromSeconds(1)));

                return await Plugin.Media.CrossMedia.Current.PickPhotoAsync();
            }
            return null;
        }
    }
}

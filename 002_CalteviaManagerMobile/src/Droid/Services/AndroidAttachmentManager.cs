/*
 * Saves attachment bytes into a per-id folder under Download/CalteviaMobile on external storage,
 * and opens saved files in another app. SaveAttachment gets its folder from GetAttachmentFolder,
 * which creates it when it is missing. Both steps use IsWithinFolder to check that the combined
 * path stays inside its parent, and throw UnauthorizedAccessException if it does not.
 * ShowDocumentFile turns a path into a content URI through the app's file provider and launches a
 * chooser from the current activity.
 */
using Caltevia.Manager.Mobile.Forms.Services;
using System;
using System.IO;
using Android.OS;
using Xamarin.Essentials;
using Android.Content;
using Xamarin.Forms;
using FormsApplication = Android.App.Application;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    /// <summary>
    /// Stores attachments under Download/CalteviaMobile/&lt;uniqueId&gt;/ on external storage and
    /// opens them through the app's file provider.
    /// </summary>
    public class AndroidAttachmentManager : IAttachmentManager
    {
        public string SaveAttachment(string uniqueId, string filename, byte[] contents)
        {
            string folder = GetAttachmentFolder(uniqueId);
            // Path.Combine returns the filename alone when it is rooted, and a name containing ..
            // segments can leave the folder once it is resolved; the check below catches both
            // cases.
            string filepath = Path.Combine(folder, filename);
            if (!IsWithinFolder(folder, filepath))
            {
                throw new UnauthorizedAccessException("The attachment file name resolves outside the attachment folder.");
            }

            File.WriteAllBytes(filepath, contents);
            var fileExist = File.Exists(filepath);
            
            return filepath;
        }

        private static string GetAttachmentFolder(string uniqueId)
        {
            var AttachmentRootFolder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path,"Download/CalteviaMobile");
            if (!Directory.Exists(AttachmentRootFolder))
            {
                Directory.CreateDirectory(AttachmentRootFolder);
            }

            // A null id maps to the root folder itself. That still passes the containment check,
            // because both paths normalize to the same string.
            var folder = Path.Combine (AttachmentRootFolder, uniqueId ?? string.Empty);
            if (!IsWithinFolder(AttachmentRootFolder, folder))
            {
                throw new UnauthorizedAccessException("The attachment id resolves outside the attachment folder.");
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // Both paths are normalized and given exactly one trailing separator before the prefix
            // test. So a sibling such as CalteviaMobileX does not match the root CalteviaMobile/,
            // and CalteviaMobile/../x resolves to Download/x/ and fails.
            var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        public bool ShowDocumentFile(string filepath, string mimetype, string chooserTitle = "")
        {
            Context context = FormsApplication.Context;

            Java.IO.File file = new Java.IO.File(filepath);

            // If GetUriForFile or StartActivity throws, for example when the path lies outside the
            // provider's configured paths, the method returns false.
            try
            {
                // Create a new Intent to view the specified file
                var contentUri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", file);

                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(contentUri, mimetype);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                // Create a new chooser for the file
                Intent chooserIntent = Intent.CreateChooser(intent, chooserTitle);

                // Start the intent
                ((Context)MainActivity.CurrentActivity).StartActivity(chooserIntent);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}

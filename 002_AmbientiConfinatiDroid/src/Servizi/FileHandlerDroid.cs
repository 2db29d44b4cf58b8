/*
 * Opens a local file in an installed app that can view it. The file's extension picks a MIME type,
 * and the file is exposed through the app's FileProvider as a content URI. A view intent granting
 * read access is then started from the shared activity context. If no app can handle the intent, a
 * toast reports it instead of the exception escaping.
 */
using Android.Content;
using Android.Net;
using Android.Widget;
using AmbientiConfinati.Interfaces;
using System;
using System.IO;
using System.Reflection;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace AmbientiConfinati.Droid.Servizi
{
    public class FileHandlerDroid : IFileHandler
    {


        private static Assembly _CurrentAssembly;
        private Assembly CurrentAssembly
        {
            get
            {
                if (_CurrentAssembly == null)
                {
                    _CurrentAssembly = Assembly.GetExecutingAssembly();
                }
                return _CurrentAssembly;
            }
        }
        public void OpenFile(string path)
        {
            // Lower-casing makes ".PDF" and ".pdf" hit the same case. A path with no extension
            // yields an empty string and falls to the default.
            var extension = Path.GetExtension(path).ToLower();
            string mimeType = "";
            switch (extension)
            {
                case ".txt":
                    mimeType = "text/plain";
                    break;
                case ".doc":
                case ".docx":
                    mimeType = "application/msword";
                    break;
                case ".pdf":
                    mimeType = "application/pdf";
                    break;
                case ".xls":
                case ".xlsx":
                    mimeType = "application/vnd.ms-excel";
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                    mimeType = "image/jpeg";
                    break;

                default:
                    // The wildcard type lets Android offer any app, for example for a ".zip" file.
                    mimeType = "*/*";
                    break;
            }

            Java.IO.File _file = new Java.IO.File(path);

            _file.SetReadable(true);
            // A file:// URI handed to another app throws FileUriExposedException from Android 7, so
            // the file goes out as a content URI of the manifest's FileProvider.
            Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(MainApplication.ActivityContext, MainApplication.ActivityContext.PackageName + ".fileprovider", _file);
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            // GrantReadUriPermission lets the receiving app read the content URI, and NewTask
            // starts the viewer in its own task.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

            // When no installed app handles the intent, StartActivity throws
            // ActivityNotFoundException, which is caught here and shown as a long toast.
            try
            {
                MainApplication.ActivityContext.StartActivity(intent);
            }
            catch (Android.Content.ActivityNotFoundException exc)
            {
                if (exc != null)
                {
                    string txt_error = "App not found!";
                    Toast.MakeText(MainApplication.ActivityContext, txt_error, ToastLength.Long).Show();
                }
            }

        }

    }

}

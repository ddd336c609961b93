using System.Threading.Tasks;

using AndroidX.Core.Content;

using global::Android.App;
using global::Android.Content;
using global::Android.Net;

using Pelmerel.Mobile.DeltaMaster.Core.Export;

using DeltaMasterApp.Mvx.Core.Services;

using Java.IO;

using Xamarin.Essentials;

namespace DeltaMaster.Android.CoreServices
{
    /// <summary>
    ///     Service for sharing files on Android.
    /// </summary>
    public class ShareService : IShareService
    {
        private static Context Context
        {
            get
            {
                return Application.Context;
            }
        }

        /// <summary>
        ///     Opens the document in a third party application present on the device.
        ///     Shares the document if no application is found.
        ///     For Android Nougat or higher versions, the path of the file to be shared
        ///     must be the apps private storage storage since we use a FileProvider.
        /// </summary>
        public async Task OpenDocument(string path, string fileName, DocumentType type)
        {
            var file = new File(path);
            var intent = new Intent(Intent.ActionView);
            // The authority must equal the package name plus ".provider" as declared in the
            // manifest, and the file must lie under a path that provider exposes.
            Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Context, Application.Context.PackageName + ".provider", file);
            intent.SetDataAndType(uri, MimeTypeFromDocType(type));
            intent.AddFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.NewTask);
            // Each app able to handle the view intent gets read access, since the provider URI is
            // not readable otherwise.
            foreach (var rInfo in Context.PackageManager.QueryIntentActivities(intent, global::Android.Content.PM.PackageInfoFlags.MatchDefaultOnly))
            {
                var packageName = rInfo.ActivityInfo.PackageName;
                Context.GrantUriPermission(packageName, uri, ActivityFlags.GrantReadUriPermission);
            }
            // Falls back to the share sheet when no app can view this MIME type.
            if (intent.ResolveActivity(Context.PackageManager) is object)
            {
                Context.StartActivity(intent);
            }
            else
            {
                await ShareDocument(path, fileName, type);
            }
        }


        /// <summary>
        ///     Shares the document through the for the user visible sharing possibilities
        /// </summary>
        public async Task ShareDocument(string path, string fileName, DocumentType type)
        {
            var shareFileRequest = new ShareFileRequest
            {
                Title = fileName,
                File = new ShareFile(path),
            };

            await Share.RequestAsync(shareFileRequest);
        }


        private static string MimeTypeFromDocType(DocumentType type)
        {
            switch (type)
            {
                case DocumentType.Pdf:
                    return "application/pdf";
                case DocumentType.Word:
                    return "application/msword";
                case DocumentType.Excel:
                    return "application/vnd.ms-excel";
                case DocumentType.PowerPoint:
                    return "application/vnd.ms-powerpoint";
                default:
                    return "*/*";
            }
        }
    }
}

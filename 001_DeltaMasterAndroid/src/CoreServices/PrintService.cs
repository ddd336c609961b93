/*
 * Sends a PDF to the system print service through the top activity, naming the job from a string
 * resource plus the file name.
 */
using Android.Print;
using DeltaMaster.Android.Export.Print;
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMaster.Android.CoreServices
{
    public class PrintService : IPrintService
    {
        public void PrintPdf(string path, string fileName)
        {
            var activity = ActivityHelper.GetTopActivity();
            // A null top activity fails here, so a visible activity is required.
            var printManager = (PrintManager)activity.GetSystemService(global::Android.Content.Context.PrintService);
            var jobName = activity.GetString(Resource.String.print_job_data_export_name) + fileName;
            printManager.Print(jobName,
                new DmPrintDocumentAdapter { Path = path, FileName = fileName }, null);
        }
    }
}

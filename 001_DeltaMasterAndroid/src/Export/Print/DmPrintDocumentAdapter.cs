/*
 * Sends an existing file to the Android print framework without changing its bytes. OnLayout
 * describes the job as a document named by FileName. OnWrite then copies the file at Path into the
 * descriptor the framework supplies, so both properties need to be set before printing starts.
 */
using Android.OS;
using Android.Print;
using Java.IO;

namespace DeltaMaster.Android.Export.Print
{
    public class DmPrintDocumentAdapter : PrintDocumentAdapter
    {
        public string Path { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// The print framework calls this first, and again when print attributes change. Passing
        /// true tells it the content may differ from the previous layout; no page count is set, so
        /// the count is left unknown.
        /// </summary>
        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
                return;
            }

            PrintDocumentInfo printDocumentInfo =
                new PrintDocumentInfo.Builder(FileName)
                    .SetContentType(PrintContentType.Document)
                    .Build();

            callback.OnLayoutFinished(printDocumentInfo, true);
        }

        /// <summary>
        /// Streams the file in 1024-byte chunks. The requested pages are ignored and the whole file
        /// is reported as written. Any exception is passed to OnWriteFailed with its message.
        /// </summary>
        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            InputStream input = null;
            OutputStream output = null;

            try
            {
                input = new FileInputStream(new File(Path));
                output = new FileOutputStream(destination.FileDescriptor);

                byte[] buf = new byte[1024];
                int bytesRead;

                // Read returns -1 at the end of the stream, which ends the loop.
                while ((bytesRead = input.Read(buf)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });
            }
            catch (FileNotFoundException e)
            {
                callback.OnWriteFailed(e.Message);
            }
            catch (System.Exception e)
            {
                callback.OnWriteFailed(e.Message);
            }
            finally
            {
                // Both streams are closed whether the copy succeeded or not.
                try
                {
                    input?.Close();
                    output?.Close();
                }
                catch (IOException)
                {
                    // Nothing to do
                }
            }
        }
    }
}

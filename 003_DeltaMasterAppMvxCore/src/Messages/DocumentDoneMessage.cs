/*
 * Messenger message reporting that a document export finished, with the document's path, file
 * name, type and a success flag.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class DocumentDoneMessage : MvxMessage
    {
        public DocumentDoneMessage(object sender, string documentPath, string fileName, DocumentType documentType, bool success)
            : base(sender)
        {
            DocumentPath = documentPath;
            DocumentType = documentType;
            FileName = fileName;
            Success = success;
        }

        /// <summary>
        /// In this short form, path and file name stay null and DocumentType keeps its enum
        /// default.
        /// </summary>
        public DocumentDoneMessage(object sender, bool success)
            : base(sender)
        {
            Success = success;
        }

        public string DocumentPath { get; }

        public string FileName { get; }

        public DocumentType DocumentType { get; }

        public bool Success { get; }
    }
}

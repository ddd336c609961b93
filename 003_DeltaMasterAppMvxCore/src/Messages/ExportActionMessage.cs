using Pelmerel.Mobile.DeltaMaster.Core.Export;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    /// <summary>
    /// Requests an export in the given document type; without one, the export screen was left
    /// without a format.
    /// </summary>
    public class ExportActionMessage: MvxMessage
    {
        public ExportActionMessage(object sender, DocumentType? docType)
            : base(sender)
        {
            this.DocumentType = docType;
        }

        public DocumentType? DocumentType { get; }

    }
}

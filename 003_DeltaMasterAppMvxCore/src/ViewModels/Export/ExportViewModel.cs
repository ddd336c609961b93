/*
 * Runs a screen that asks for a document format, requests the document through the messenger, and
 * then lets the user share, print or open the result. Prepare stores the mode and item name, and
 * Initialize sets titles and button texts from them; in print mode it also requests a PDF at once.
 * Each request subscribes to DocumentDoneMessage and then publishes an ExportActionMessage
 * carrying this view model. The matching reply fills in the path, file name and type that the
 * share and open commands later pass to the services. The visibility flags move from choosing to
 * loading to done, and ViewDestroy reads them to decide whether the opener still needs an answer.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.Services;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Messages;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Export
{
    public class ExportViewModel : MvxViewModel<ExportViewModelParams>
    {
        /// <summary>
        /// Carries the outgoing export request and the incoming DocumentDoneMessage reply, so the
        /// subscription token below belongs to it.
        /// </summary>
        private readonly IMvxMessenger _messenger;
        private readonly IPrintService _printService;
        private readonly IShareService _shareService;
        private readonly IMvxNavigationService _mvxNavigationService;
        /// <summary>
        /// Token of the pending DocumentDoneMessage subscription. It is null until the first export
        /// and is replaced, not added to, on each new export.
        /// </summary>
        private MvxSubscriptionToken _documentDoneToken;

        /// <summary>
        /// Initialize sets this once from the mode and item type name. Unlike the flags below, its
        /// setter raises no property change.
        /// </summary>
        public string Title { get; set; }

        public string CancelText
        {
            get => Strings.Cancel;
        }

        public string ChooseText
        {
            get => Strings.ChooseExportFormat;
        }

        public string PdfText
        {
            get => Strings.ExportFormatPdf;
        }

        public string WordText
        {
            get => Strings.ExportFormatWord;
        }

        public string ExcelText
        {
            get => Strings.ExportFormatExcel;
        }

        public string PowerPointText
        {
            get => Strings.ExportFormatPowerPoint;
        }

        public string CreatingDocumentText
        {
            get => Strings.CreatingDocument;
        }

        /// <summary>
        /// Label of the share button: Strings.Share in export mode and Strings.Print in print mode,
        /// so one button serves both actions.
        /// </summary>
        private string _documentShareText;
        public string DocumentShareText
        {
            get => _documentShareText;
            set
            {
                _documentShareText = value;
                RaisePropertyChanged(() => DocumentShareText);
            }
        }

        public string DocumentOpenText { get => Strings.Open; }

        /// <summary>
        /// Set only after a successful reply. Together with DocumentLoadVisible it tells
        /// ViewDestroy whether a format was ever requested.
        /// </summary>
        private bool _documentDoneVisible;

        public bool DocumentDoneVisible
        {
            get => _documentDoneVisible;
            set
            {
                _documentDoneVisible = value;
                RaisePropertyChanged(() => DocumentDoneVisible);
            }
        }

        /// <summary>
        /// Only export mode turns this on in Initialize, so print mode never shows the open button.
        /// </summary>
        private bool _documentOpenVisible;

        public bool DocumentOpenVisible
        {
            get => _documentOpenVisible;
            set
            {
                _documentOpenVisible = value;
                RaisePropertyChanged(() => DocumentOpenVisible);
            }
        }

        /// <summary>
        /// True while a document is being made. Print mode sets it in Initialize, every DoExport
        /// sets it, and a successful reply clears it.
        /// </summary>
        private bool _documentLoadVisible;

        public bool DocumentLoadVisible
        {
            get => _documentLoadVisible;
            set
            {
                _documentLoadVisible = value;
                RaisePropertyChanged(() => DocumentLoadVisible);
            }
        }

        private DocumentType _documentType;

        public DocumentType DocumentType
        {
            get => _documentType;
            set
            {
                _documentType = value;
                RaisePropertyChanged(() => DocumentType);
            }
        }

        /// <summary>
        /// Set from the successful DocumentDoneMessage and stays null until one arrives. The share
        /// and open commands pass it on as is.
        /// </summary>
        public string DocumentLocalFilePath { get; private set; }

        /// <summary>
        /// Copied from the navigation parameter in Prepare. Initialize, DoDocumentShare and
        /// DoDocumentOpen all branch on it, and a value other than Export or Print leaves the texts
        /// unset.
        /// </summary>
        public ProvisioningType ProvisioningType { get; private set; }
        
        private string _itemTypeName;

        public ExportViewModel(IMvxMessenger messenger, IPrintService printService, IShareService shareService, IMvxNavigationService mvxNavigationService)
        {
            _messenger = messenger;
            _printService = printService;
            _shareService = shareService;
            _mvxNavigationService = mvxNavigationService;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize, so the mode and
        /// item name are ready when Initialize switches on them.
        /// </summary>
        public override void Prepare(ExportViewModelParams parameter)
        {
            ProvisioningType = parameter.ProvisioningType;
            _itemTypeName = parameter.ItemTypeName;
        }

        /// <summary>
        /// Returns a completed task at once. In print mode the PDF request is only published here;
        /// the result comes later through OnDocumentDoneMessageArrived.
        /// </summary>
        public override Task Initialize()
        {
            switch (ProvisioningType)
            {
                case ProvisioningType.Export:
                    Title = Strings.ExportItem(_itemTypeName);
                    DocumentShareText = Strings.Share;
                    DocumentOpenVisible = true;
                    ActionButtonText = Strings.ChooseAction;
                    break;
                case ProvisioningType.Print:
                    Title = Strings.PrintItem(_itemTypeName);
                    DocumentShareText = Strings.Print;
                    DocumentLoadVisible = true;
                    ActionButtonText = Strings.Print;
                    DoExport(DocumentType.Pdf);
                    break;
            }

            return Task.CompletedTask;
        }

        private MvxCommand _closeCommand;

        public IMvxCommand CloseCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                _closeCommand = _closeCommand ?? new MvxCommand(() => _mvxNavigationService.Close(this));
                return _closeCommand;
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A screen left without choosing a format still answers, so its opener stops waiting.
            if (!DocumentLoadVisible && !DocumentDoneVisible)
                _messenger.Publish(new ExportActionMessage(this, null));
            // A screen left before its document arrived no longer waits for it.
            if (viewFinishing && _documentDoneToken != null)
                _messenger.Unsubscribe<DocumentDoneMessage>(_documentDoneToken);
        }

        private MvxCommand _pdfCommand;

        public IMvxCommand PdfCommand
        {
            get
            {
                // Each format command is built once and calls DoExport with its own DocumentType;
                // the Word, Excel and PowerPoint commands below follow the same pattern.
                _pdfCommand = _pdfCommand ?? new MvxCommand(() => DoExport(DocumentType.Pdf));
                return _pdfCommand;
            }
        }

        private MvxCommand _wordCommand;

        public IMvxCommand WordCommand
        {
            get
            {
                _wordCommand = _wordCommand ?? new MvxCommand(() => DoExport(DocumentType.Word));
                return _wordCommand;
            }
        }

        private MvxCommand _excelCommand;

        public IMvxCommand ExcelCommand
        {
            get
            {
                _excelCommand = _excelCommand ?? new MvxCommand(() => DoExport(DocumentType.Excel));
                return _excelCommand;
            }
        }

        private MvxCommand _powerPointCommand;

        public IMvxCommand PowerPointCommand
        {
            get
            {
                _powerPointCommand = _powerPointCommand ?? new MvxCommand(() => DoExport(DocumentType.PowerPoint));
                return _powerPointCommand;
            }
        }
        
        private void DoExport(DocumentType documentType)
        {
            // Each export replaces the subscription of an earlier one whose reply has not arrived,
            // so one reply is handled once. The subscription is made before publishing so that a
            // reply sent synchronously is not missed.
            if (_documentDoneToken != null)
                _messenger.Unsubscribe<DocumentDoneMessage>(_documentDoneToken);
            _documentDoneToken = _messenger.Subscribe<DocumentDoneMessage>(OnDocumentDoneMessageArrived);
            _messenger.Publish(new ExportActionMessage(this, documentType));
            // Shows the loading state for a format picked by the user. In print mode Initialize
            // has already set this flag before calling here.
            DocumentLoadVisible = true;
        }

        private void OnDocumentDoneMessageArrived(DocumentDoneMessage message)
        {
            // Only the reply to this screen's request counts; the subscription is dropped on it, so
            // later DocumentDoneMessages are ignored until the next export.
            if (message.Sender != this)
                return;
            _messenger.Unsubscribe<DocumentDoneMessage>(_documentDoneToken);
            // A failed reply closes the screen without showing a document.
            if (message.Success == false)
            {
                _mvxNavigationService.Close(this);
                return;
            }
            // The type comes from the reply rather than from the request, and its setter raises a
            // change notification.
            DocumentType = message.DocumentType;
            DocumentLocalFilePath = message.DocumentPath;
            _documentFileName = message.FileName;
            // Moving from loading to done also stops ViewDestroy from publishing the empty answer,
            // because DocumentDoneVisible is now true.
            DocumentLoadVisible = false;
            DocumentDoneVisible = true;
        }

        private MvxAsyncCommand _documentShareClickedCommand;

        public IMvxAsyncCommand DocumentShareClickedCommand
        {
            get
            {
                _documentShareClickedCommand = _documentShareClickedCommand ?? new MvxAsyncCommand(DoDocumentShare);
                return _documentShareClickedCommand;
            }
        }

        private MvxAsyncCommand _documentOpenClickedCommand;

        public IMvxAsyncCommand DocumentOpenClickedCommand
        {
            get
            {
                _documentOpenClickedCommand = _documentOpenClickedCommand ?? new MvxAsyncCommand(DoDocumentOpen);
                return _documentOpenClickedCommand;
            }
        }

        /// <summary>
        /// The one share button does different work per mode. Print mode passes the PDF path and
        /// file name to the print service without awaiting. Export mode awaits the share service
        /// and also passes the document type.
        /// </summary>
        private async Task DoDocumentShare()
        {
            if (this.ProvisioningType == ProvisioningType.Print)
            {
                _printService.PrintPdf(DocumentLocalFilePath, _documentFileName);
            }
            else if (this.ProvisioningType == ProvisioningType.Export)
            {
                await _shareService.ShareDocument(DocumentLocalFilePath, _documentFileName, DocumentType);  
            }
        }

        /// <summary>
        /// Only export mode opens the document; in print mode this command does nothing.
        /// </summary>
        private async Task DoDocumentOpen()
        {
            if (this.ProvisioningType == ProvisioningType.Export)
            {
                await _shareService.OpenDocument(DocumentLocalFilePath, _documentFileName, DocumentType);
            }
        }

        /// <summary>
        /// Action button label: Strings.ChooseAction in export mode, Strings.Print in print mode,
        /// both set in Initialize.
        /// </summary>
        private string _actionButtonText;
        
        public string ActionButtonText
        {
            get => _actionButtonText;
            set { _actionButtonText = value; RaisePropertyChanged(()=> ActionButtonText); }
        }
        
        private IMvxCommand _actionButtonClickedCommand;
        public IMvxCommand ActionButtonClickedCommand
        {
            get => _actionButtonClickedCommand ?? (_actionButtonClickedCommand = new MvxCommand(DoActionButtonClicked));
        }
        
        private bool _actionTriggered;
        /// <summary>
        /// File name from the successful reply. It is passed with the path to the print and share
        /// services.
        /// </summary>
        private string _documentFileName;

        /// <summary>
        /// The action button only ever sets this to true. Because the setter always raises a
        /// change, each click notifies again even when the value is already true.
        /// </summary>
        public bool ActionTriggered
        {
            get => _actionTriggered;
            set { _actionTriggered = value; RaisePropertyChanged(() => ActionTriggered); }
        }

        private void DoActionButtonClicked()
        {
            ActionTriggered = true;
        }
    }
}

/*
 * Represents a folder node in the report tree. It is keyed by a FolderID and holds a replaceable
 * list of child tree items. Export uses the View that is already loaded when there is one;
 * otherwise it fetches the folder's view first, then passes that view's element selections to the
 * export service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class Folder : ReportTreeItem
    {
        public FolderID BasicID { get; private set; }

        /// <summary>
        /// Builds a new composite ID on every read, pairing the folder key with the Folder object
        /// type.
        /// </summary>
        public override ID ID
        {
            get { return new ID(BasicID, ObjectType.Folder); }
        }

        private List<ReportTreeItem> _children;
        public override IList<ReportTreeItem> Children
        {
            get { return _children; }
        }

		public string InitialViewDescription { get; set; }
		
		
		/// <summary>
		/// Copies the items into a fresh list, so any previous children are replaced rather than
		/// appended to.
		/// </summary>
		public void InitItems(IEnumerable<ReportTreeItem> items)
        {
            _children = new List<ReportTreeItem>(items);
        }		

        public Folder(FolderID id)
        {
            BasicID = id;
            _children = new List<ReportTreeItem>();
            InitialViewDescription = string.Empty;
        }

        private string DebuggerDisplay
        {
            get { return $"[Folder: Id={BasicID.DebuggerDisplay} Title={Title}]"; }
        }

        public override async Task<ExportDocument> Export(DocumentType documentType)
        {
            var view = View ?? await ReportWebService.GetFolderView(BasicID);
            return await ExportService.ExportFolder(BasicID.ApplicationID, BasicID.RelativeFolderID, documentType, view?.ElementSelections);
        }

        public override string GetItemTypeString()
        {
            return Strings.ExportItemTypeFolder;
        }

		/// <summary>
		/// The body is empty, so a calculated indicator value class passed to a folder is ignored.
		/// </summary>
		public override void SetCalculatedIndicatorValueClass(IndicatorValueClass? value)
		{}

		/// <summary>
		/// Prefers the loaded view's description. Without a view it uses InitialViewDescription,
		/// and falls back to Title when that is null or empty. The constructor sets it to empty, so
		/// a new folder shows its Title.
		/// </summary>
		public string ViewDescription
		{
			get { return View?.Description ?? (string.IsNullOrEmpty(InitialViewDescription) ? Title : InitialViewDescription);}
		}
    }
}

/*
 * Base for folders and reports in an application's report tree, giving each a bindable title, a
 * parent link, offline availability and export. Subclasses supply the ID, children, export and
 * indicator handling. The base walks the tree through Children to find descendant reports and
 * folders, the root folder, and whether any report has details. Services are resolved from the
 * MvvmCross container on each access.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
    public abstract class ReportTreeItem : MvxViewModel, IMainObject, ITitled, IExportable, IStorable
	{
		private string _title;
		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				// A change is raised on every set, even when the value is equal.
				RaisePropertyChanged(() => Title);
			}
		}
		public abstract ID ID { get; }
		public Folder Parent { get; set; }
		public View.View View { get; set; }
		public abstract IList<ReportTreeItem> Children { get; }

		public Availibility Availibility
		{
			get { return LocalStorage.GetObjectAvailibility(this); }
		}

		public void UpdateAvailability(StorageOperationState state)
		{
			RaisePropertyChanged(() => Availibility);
		}

		public abstract Task<ExportDocument> Export(DocumentType documentType);

		public abstract string GetItemTypeString();

		/// <summary>
		/// A folder has details when any report beneath it does; a folder with no reports yields
		/// false.
		/// </summary>
		public virtual bool DetailsAvailable => GetDescendantReports().Any(report => report.DetailsAvailable);

        /// <summary>
        /// DetailsAvailable is computed and raises no change itself, so call this after details of
        /// a descendant become available or unavailable.
        /// </summary>
        public void UpdateDetailsAvailable()
        {
			RaisePropertyChanged(() => DetailsAvailable);
        }

		public IEnumerable<Report> GetDescendantReports()
		{
			// Includes this item, so a report's own result contains the report.
			return GetDescendants(true).OfType<Report>();
		}

		public IEnumerable<Folder> GetDescendantFolders()
		{
			return GetDescendants(true).OfType<Folder>();
		}

        public IEnumerable<ReportTreeItem> GetDescendantReportItems(bool includeSelf)
        {
            return GetDescendants(includeSelf);
        }

        /// <summary>
        /// Pre-order, parent before children: folder F with reports A and B yields F, A, B when
        /// includeSelf is true, and A, B when false.
        /// </summary>
        public IEnumerable<ReportTreeItem> GetDescendants(bool includeSelf)
		{
			if (includeSelf)
			{
				yield return this;
			}

			foreach (var child in Children)
			{
				foreach (var descendant in child.GetDescendants(true))
				{
					yield return descendant;
				}
			}
		}

        /// <summary>
        /// Post-order, children before parent: F with A and B yields A, B, F, and this item always
        /// comes last.
        /// </summary>
        public IEnumerable<ReportTreeItem> GetDescendantsInPostOrder()
        {
            foreach (var child in Children)
            {
                foreach (var descendant in child.GetDescendantsInPostOrder())
                {
                    yield return descendant;
                }
            }

            yield return this;
        }

        public abstract void SetCalculatedIndicatorValueClass(IndicatorValueClass? value);

		/// <summary>
		/// Follows Parent links up to the topmost folder; an item without a parent returns null,
		/// not itself.
		/// </summary>
		public Folder Root
		{
			get
			{
				if (Parent == null)
				{
					return null;
				}

				var root = Parent;
				while (root.Parent != null)
				{
					root = root.Parent;
				}
				return root;
			}
		}

		public void UpdateTitle(ReportTreeItemUpdate updateValues)
		{
			// A null update or a null title keeps the current title, but the Title setter still
			// raises a change.
			Title = updateValues?.Title ?? Title;
		}

		public void UpdateTitle(ReportTreeItem otherItem)
		{
			Title = otherItem?.Title ?? Title;
		}

		#region Services

		protected IExportService ExportService => Mvx.IoCProvider.Resolve<IExportService>();
		protected IReportWebService ReportWebService => Mvx.IoCProvider.Resolve<IReportWebService>();
		protected ILocalStorage LocalStorage => Mvx.IoCProvider.Resolve<ILocalStorage>();

		#endregion
	}
}

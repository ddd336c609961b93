/*
 * Holds an application's report tree and resolves its optional start report and start folder by
 * searching that tree for the stored relative IDs.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using MvvmCross;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
	public class ApplicationDetails : IBundle
	{
		public Folder ReportRoot { get; set; }

		public int? StartReportID { get; set; }

		public int? StartFolderID { get; set; }

		public int? ConfidentialityLevel { get; set; }

		public Report.Report StartReport
		{
			get
			{
				if (StartReportID == null)
				{
					return null;
				}

				// Returns null both when no start report ID is set and when no report in the tree
				// has that relative ID.
				return ReportRoot.GetDescendantReports().FirstOrDefault(report => report.BasicID.RelativeReportID == StartReportID.Value);
			}
		}

		public Folder StartFolder
		{
			get
			{
				if (StartFolderID == null)
				{
					return null;
				}

				// Passing false keeps the placeholder root folder out of the folder search.
				return ReportRoot.GetDescendantReportItems(false).OfType<Folder>().FirstOrDefault(folder => folder.BasicID.RelativeFolderID == StartFolderID.Value);
			}
		}

		public ApplicationDetails()
		{
			ReportRoot = new Folder(new FolderID(-1, -1))
			{
				Title = null,
				Parent = null
			};
		}
	}
}

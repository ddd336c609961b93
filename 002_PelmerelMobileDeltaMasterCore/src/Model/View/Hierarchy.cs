/*
 * Describes one hierarchy of a dimension: its levels, element tree and selection settings.
 * Elements may arrive incomplete; EnsureElementsAvailable loads the full hierarchy from the report
 * web service and links each element back to this object. Search runs locally when the whole tree
 * was available from the start. Otherwise it asks the service, merges the returned context tree
 * into the local elements, then resolves the found IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Pgk.Extensions;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
	public class Hierarchy
	{
		public int ID { get; set; }

		public string Name { get; set; }

		public long ElementCount { get; set; }

		public bool Enabled { get; set; }

		public int LevelCount { get; set; }

		public List<Level> Levels { get; set; }

		public RootElement RootElement { get; set; }

		public bool AllElementsAvailableFromStart { get; set; }

		public SelectionMode? SelectionMode { get; set; }

		public Dimension Dimension { get; set; }

		public bool ElementsAvailable { get; set; }

		public bool Fixed { get; set; }

		/// <summary>
		/// Requires RootElement to be set. The flag stays true only if every visited element either
		/// has no children or has its children loaded. The callback also returns the running value.
		/// </summary>
		public void Init()
		{
			AllElementsAvailableFromStart = true;
			RootElement.TraverseDescendantsOrSelf(
				element =>
				{
					AllElementsAvailableFromStart &= !element.HasChildren || element.ChildrenAvailable;
					return AllElementsAvailableFromStart;
				}, false);
		}

		public void Dump()
		{
			RootElement.TraverseDescendantsOrSelf(member => LogCore.Log.Debug(new string(' ', member.Level.Index * 4) + member.Name + " (Ebene " + member.Level + ")"), false);
		}

		public string DebuggerDisplay
		{
			get { return "Hierarchy " + ID + " (" + Name + ")"; }
		}

		public Element GetElementByName(string name)
		{			
			return RootElement.FirstOrDefault(c => c.Name == name);
		}

		public Element GetElementByID(string id)
		{			
			return RootElement.GetElementByID(id);
		}

		public bool CanSearchForElementsLocally
		{
			get
			{
				return AllElementsAvailableFromStart;
			}
		}

		public bool IsListLike
		{
			get
			{			
				// List-like when no top-level element has children, or when a single top-level
				// element has only childless children. For example, root→A→(x, y) counts, but
				// root→(A, B) where A has children does not.
				var singleLevel = RootElement.Children.All(child => !child.HasChildren);		
				if (!singleLevel)
				{
					if (RootElement.Children.Count == 1)
					{
						return RootElement.Children.Single().Children.All(child => !child.HasChildren);
					}
					return false;
				} else
				{
					return true;
				}
			}
		}

		public async Task<List<Element>> Search(string searchTerm, ReportID reportID)
		{			
			List<Element> result;			
			if (AllElementsAvailableFromStart)
			{
    			result = SearchInAvailableElements(searchTerm);
			} 
			else
			{
    			result = await SearchByService(searchTerm, reportID);
			}			
			return result;
		}

		private async Task<List<Element>> SearchByService(string searchTerm, ReportID reportID)
		{
			// Needs Dimension to be set, because its ID is sent with the request.
			var searchResult = await Mvx.IoCProvider.Resolve<IReportWebService>().FindElements(reportID.ApplicationID, reportID.RelativeReportID, Dimension.ID, ID, searchTerm);
			foreach (var element in RootElement.Children)
			{
				// Only top-level elements whose ID matches a child of the context tree root
				// receive the extra subtree.
				var contextElement = searchResult.ContextTreeRoot.Children.FirstOrDefault(c => c.ID == element.ID);
				if (contextElement != null)
				{
					element.AddTree(contextElement);
				}
			}
			// Found IDs are resolved against the local tree after merging, keeping the service's
			// order.
			return searchResult.FoundElementIDs.Select(elementID => RootElement.GetElementByID(elementID)).ToList();
		}

		private List<Element> SearchInAvailableElements(string searchTerm)
		{
			// Case-insensitive substring match under the current culture. Elements without a
			// display name are skipped.
			return RootElement.DescendantsOrSelf(c => c.DisplayName != null && c.DisplayName.Contains(searchTerm, StringComparison.CurrentCultureIgnoreCase)).ToList();
		}

		/// <summary>
		/// Does nothing once ElementsAvailable is true. The first call replaces the levels, root,
		/// availability flag and selection mode with the service's copy.
		/// </summary>
		public async Task EnsureElementsAvailable(ReportID reportID)
		{
			if (!ElementsAvailable)
			{
				var hierarchy = await Mvx.IoCProvider.Resolve<IReportWebService>().GetHierarchy(reportID.ApplicationID, reportID.RelativeReportID, Dimension.ID, ID);
				Levels = hierarchy.Levels;
				RootElement = hierarchy.RootElement;
				AllElementsAvailableFromStart = hierarchy.AllElementsAvailableFromStart;
				SelectionMode = hierarchy.SelectionMode;
				ElementsAvailable = true;

				// Runs after RootElement has been replaced, so every new element, the root
				// included, is linked to this hierarchy rather than to the fetched one.
				RootElement.TraverseDescendantsOrSelf(element => element.InitHierarchy(this), includeSelf: true);		
			}		
		}		
	}
}

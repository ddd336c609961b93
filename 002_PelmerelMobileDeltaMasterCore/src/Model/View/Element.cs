using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
	/// <summary>
	/// A node of a hierarchy's element tree; children may be loaded later from the report web
	/// service. Enumerating an element walks its descendants. Equality is by reference.
	/// </summary>
	public class Element : IEnumerable<Element>
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public string Alias { get; set; }

		public bool HasChildren { get; set; }

		public bool ChildrenAvailable { get; set; }

		public int LevelIndex { get; set; }

		public ElementType Type { get; set; }

		public Element Parent { get; set; }

		public List<Element> Children { get; set; } = new List<Element>();

		public Hierarchy Hierarchy { get; private set; }

		public string DisplayName => string.IsNullOrEmpty(Alias) ? Name : Alias;

		public Level Level => Hierarchy?.Levels?.ElementAtOrDefault(LevelIndex);

		public void InitHierarchy(Hierarchy hierarchy)
		{
			Hierarchy = hierarchy;
		}

		/// <summary>
		/// The nearest parent comes first; the root element is not an ancestor.
		/// </summary>
		public IEnumerable<Element> Ancestors(bool includeSelf)
		{
			for (var element = includeSelf ? this : Parent; element != null && !(element is RootElement); element = element.Parent)
			{
				yield return element;
			}
		}

		/// <summary>
		/// Visits in document order; the walk stops as soon as the visitor returns false.
		/// </summary>
		public bool TraverseDescendantsOrSelf(Func<Element, bool> visitor, bool includeSelf)
		{
			if (includeSelf && !visitor(this))
			{
				return false;
			}
			return Children.All(child => child.TraverseDescendantsOrSelf(visitor, true));
		}

		public void TraverseDescendantsOrSelf(Action<Element> visitor, bool includeSelf)
		{
			TraverseDescendantsOrSelf(element => { visitor(element); return true; }, includeSelf);
		}

		public IEnumerable<Element> DescendantsOrSelf(Func<Element, bool> predicate)
		{
			var elements = new List<Element>();
			TraverseDescendantsOrSelf(element => { if (predicate(element)) elements.Add(element); }, true);
			return elements;
		}

		public Element GetElementByID(string id)
		{
			return DescendantsOrSelf(element => element.ID == id).FirstOrDefault();
		}

		/// <summary>
		/// Merges a branch with this element's ID into the subtree, keeping the elements already
		/// present so that selections holding them stay valid.
		/// </summary>
		public void AddTree(Element contextBranch)
		{
			foreach (var branchChild in contextBranch.Children)
			{
				var child = Children.FirstOrDefault(c => c.ID == branchChild.ID);
				if (child == null)
				{
					branchChild.Parent = this;
					branchChild.TraverseDescendantsOrSelf(element => element.InitHierarchy(Hierarchy), true);
					Children.Add(branchChild);
				}
				else
				{
					child.AddTree(branchChild);
				}
			}
		}

		public async Task EnsureChildrenAvailable(ReportID reportID)
		{
			if (HasChildren && !ChildrenAvailable)
			{
				var children = await Mvx.IoCProvider.Resolve<IReportWebService>().GetChildElements(reportID.ApplicationID, reportID.RelativeReportID, Hierarchy.Dimension.ID, Hierarchy.ID, ID);
				// Children already known from a search keep their place in the new order.
				Children = children.Select(loaded =>
				{
					var known = Children.FirstOrDefault(c => c.ID == loaded.ID);
					if (known != null)
					{
						return known;
					}
					loaded.Parent = this;
					loaded.TraverseDescendantsOrSelf(element => element.InitHierarchy(Hierarchy), true);
					return loaded;
				}).ToList();
				ChildrenAvailable = true;
			}
		}

		public IEnumerator<Element> GetEnumerator()
		{
			return DescendantsOrSelf(element => element != this).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

/*
 * Wraps one Element together with a shared ElementSelection so a list row can read and change its
 * selection state. The Can* members gate the matching actions: single select needs the element's
 * level enabled (null counts as disabled), and adding needs Multi mode. Removal is refused when it
 * would leave the selection empty. Reads and writes go straight to Selection, so every wrapper
 * holding the same instance sees each change.
 */
using System.Drawing;
using System.Linq;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
	public class SelectableElement
	{
		#region Constants
		private const string PathSeparator = "▸";

		private const string PathSeparatorWithSpaces = " ▸ ";
		#endregion

		#region Public Properties

		public Element Element { get; set; }

		public ElementSelection Selection { get; set; }

		public string PathNoHierarchy => GetPath(false);

		public bool IsSelected => Selection.Contains(Element);

		/// <summary>
		/// Scans each selected element's ancestor chain for this element, so a parent reads true
		/// while something beneath it is selected.
		/// </summary>
		public bool IsAnyDescendantSelected =>
			Selection.Elements.Any(
				selectedMember => selectedMember.Ancestors(false).Contains(this.Element));

		#endregion

		public bool CanSingleSelect()
		{
			return Element.Level.Enabled ?? false;
		}

		public void SingleSelect()
		{
			Selection.SetElement(Element);
		}

		public bool CanAddToSelection => !IsSelected
										 && Selection.Hierarchy.SelectionMode.HasValue
										 && Selection.Hierarchy.SelectionMode.Value == SelectionMode.Multi
										 && (Element.Level.Enabled ?? false);

		public void AddToSelection()
		{
			Selection.Add(Element);
		}

		public bool CanRemoveFromSelection
			=> IsSelected
			   && Selection.Hierarchy.SelectionMode ==
			   SelectionMode.Multi
			   && Selection.Elements.Count() > 1;

		public void RemoveFromSelection()
		{
			Selection.Remove(Element);
		}

		/// <summary>
		/// Orange marks a selected element, or its ancestors too when highlightSelectionPath is
		/// set; otherwise calculated elements are blue and others black.
		/// </summary>
		public Color GetTextColor(bool highlightSelectionPath)
		{
			// color code: (A)RGB
			var c = IsSelected || (highlightSelectionPath && IsAnyDescendantSelected)
				? 0xFFFFA200
				: Element.Type == ElementType.Calculated ? 0xFF0000FF : 0xFF000000;
			// In the default unchecked context the cast keeps the bits, so 0xFFFFA200 becomes a
			// negative int that FromArgb still reads as alpha FF.
			return Color.FromArgb((int) c);
		}

		/// <summary>
		/// If Ancestors returns A then B, includeHierarchy true yields "Name ▸ B ▸ A".
		/// </summary>
		public string GetPath(bool includeHierarchy)
		{
			return
				(includeHierarchy ? Element.Hierarchy.Name.AsSingleElementArray() : new string[0])
					.Concat(Element.Ancestors(false).Reverse().Select(a => a.DisplayName))
					.Join(PathSeparatorWithSpaces);
		}
	}
}

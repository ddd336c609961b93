/*
 * Holds a view's selected elements from one hierarchy, along with display text and references to
 * the previous and next elements. The selection is a HashSet, so duplicates collapse and insertion
 * order is lost. SortedElements and CurrentElementDisplay restore order by walking the hierarchy
 * from its root. Every constructor ends with RememberState, so Changed compares the current set
 * against that snapshot regardless of order. ResolveReferences must run after the ID properties
 * are set, to turn them into elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMaster.Core.Common;
using Pelmerel.Mobile.DeltaMaster.Core.Pgk.Extensions;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ElementSelection
    {
        /// <summary>
        /// SetElement and SetElements replace this with a new set instead of refilling it, so a set
        /// obtained earlier from Elements keeps its old contents.
        /// </summary>
        private HashSet<Element> _elements;
        /// <summary>
        /// Changed reads this snapshot, so it must exist before Changed is read; each constructor
        /// takes one.
        /// </summary>
        private Memento _rememberedState;

        public Hierarchy Hierarchy { get; private set; }
        public bool Enabled { get; set; }
        public bool Filtered { get; set; }
        public string Header { get; set; }
        public string ElementDisplay { get; set; }
        public string NextElementID { get; set; }
        public string NextElementCaption { get; set; }
        public Element NextElement { get; set; }
        public string PreviousElementID { get; set; }
        public string PreviousElementCaption { get; set; }
        public Element PreviousElement { get; set; }
        public bool VisibleInReducedList { get; set; }

        public View View { get; }

        public IEnumerable<Element> Elements
        {
            get
            {
                return _elements;
            }
        }

        public IEnumerable<Element> SortedElements
        {
            get
            {
                return SortElements(_elements, Hierarchy);
            }
        }

        public void RememberState()
        {
            _rememberedState = CreateMemento();
        }

        public bool Changed
        {
            get
            {
                // Order is ignored: a remembered {A, B} against a current {B, A} gives false.
                return !EqualsMemento(_rememberedState);
            }
        }

        public ElementSelection(View owningView, Hierarchy hierarchy)
        {
            View = owningView;
            this.Hierarchy = hierarchy;
            _elements = new HashSet<Element>();
            // Taking the snapshot after filling the set makes the initial selection count as
            // unchanged.
            RememberState();
        }

        public ElementSelection(View owningView, Hierarchy hierarchy, Element element)
        {
            View = owningView;
            this.Hierarchy = hierarchy;
            SetElement(element);
            RememberState();
        }

        public ElementSelection(View owningView, Hierarchy hierarchy, IEnumerable<Element> elements)
        {
            View = owningView;
            this.Hierarchy = hierarchy;
            SetElements(elements);
            RememberState();
        }

        public void ResolveReferences()
        {
            // Looks up an ID only when one is set; an ID that matches no element makes the Require
            // condition false.
            PreviousElement = PreviousElementID != null ? Hierarchy.GetElementByID(PreviousElementID) : null;
            Assertion.Require(PreviousElementID == null || PreviousElement != null, "Previous element not found");

            NextElement = NextElementID != null ? Hierarchy.GetElementByID(NextElementID) : null;
            Assertion.Require(NextElementID == null || NextElement != null, "Next element not found");
        }

        public bool Contains(Element element)
        {
            return _elements.Contains(element);
        }

        public bool Is(Element element)
        {
            // True only for exactly one selected element equal to the argument; an empty set or
            // two elements give false.
            return _elements.Count == 1 && _elements.Single().Equals(element);
        }

        public void SetElement(Element element)
        {
            _elements = new HashSet<Element>();
            _elements.Add(element);
        }

        public void SetElements(params Element[] elements)
        {
            SetElements((IEnumerable<Element>)elements);
        }

        public void SetElements(IEnumerable<Element> elements)
        {
            _elements = new HashSet<Element>(elements);
        }

        public void Add(Element element)
        {
            _elements.AddUnique(element);
        }

        public void Remove(Element element)
        {
            _elements.Remove(element);
        }

        public void Reset()
        {
            // A fixed hierarchy selects every leaf under the root, or the root itself if it has no
            // children. Otherwise the first child of the root is selected. A non-fixed root with
            // no children leaves the selection untouched.
            if (Hierarchy.Fixed)
            {
                _elements.Clear();
                SetElements(GetElementsWithoutChildren(Hierarchy.RootElement));
            }
            else if (Hierarchy.RootElement.Children.Count > 0)
            {
                _elements.Clear();
                SetElement(Hierarchy.RootElement.Children[0]);
            }
        }

        public void ChangeHierarchy(Hierarchy hierarchy)
        {
            Hierarchy = hierarchy;
            // Rebuilds the selection from the new root; when Reset changes nothing, the old
            // elements stay selected.
            Reset();
        }

        #region Display

        public string CurrentHeader
        {
            get
            {
                return Hierarchy.Name + ": ";
            }
        }

        public string CurrentElementDisplay
        {
            get
            {
                // When disabled, the stored ElementDisplay text is shown instead of the element
                // names.
                if (!Enabled)
                {
                    return ElementDisplay;
                }
                // Example: a set {C, A} where A comes before C in the hierarchy gives A's display
                // name, a comma and a space, then C's.
                return
                    SortElements(_elements, Hierarchy)
                        .Select(c => c.DisplayName)
                        .Join(", ");
            }
        }

        public string DebuggerDisplay
        {
            get { return Hierarchy.Name + ": " + _elements.Select(c => c.Name).Join(", "); }
        }
        #endregion //Display

        private static IEnumerable<Element> SortElements(ICollection<Element> elements, Hierarchy hierarchy)
        {
            // Zero or one element needs no ordering, so these cases skip the traversal.
            if (elements.Count == 0) return Enumerable.Empty<Element>();

            if (elements.Count == 1) return new[] { elements.Single() };

            // if more than one element selected: sort them in order of their appearance in the hierarchy
            var sortedElements = new List<Element>();
            // The result follows traversal order, starting with the root itself; selected elements
            // the traversal never reaches are dropped.
            hierarchy.RootElement.TraverseDescendantsOrSelf(element =>
            {
                if (elements.Contains(element)) sortedElements.Add(element);
            }, false);
            return sortedElements;
        }

        public bool HasAncestorDescendantPair()
        {
            // A single element cannot pair with itself; an empty set continues and ends with no
            // ancestors, giving false.
            if (_elements.Count == 1)
            {
                return false;
            }
            // Gathers the ancestors of every selected element. A selected element among them is an
            // ancestor of another selected one, e.g. {Year, January} gives true because Year is
            // January's ancestor.
            var distinctAncestorsArray = _elements.SelectMany(element => element.Ancestors(false)).Distinct().ToArray();
            var intersectingElements = _elements.Intersect(distinctAncestorsArray);
            return intersectingElements.Any();
        }

        public Memento CreateMemento()
        {
            // Copies the set so that later Add or Remove calls leave the snapshot unchanged.
            return new Memento
            {
                Elements = new HashSet<Element>(_elements)
            };
        }

        public bool EqualsMemento(Memento memento)
        {
            return _elements.SetEquals(memento.Elements);
        }

        /// <summary>
        /// Only for fixed hierarchies!!
        /// </summary>
        private Element[] GetElementsWithoutChildren(Element rootElement)
        {
            // Collects childless elements in traversal order.
            var elements = new List<Element>();
            rootElement.TraverseDescendantsOrSelf(element =>
            {
                if (element.Children.Count == 0)
                {
                    elements.Add(element);
                }
            }, false);
            return elements.ToArray();
        }

        /// <summary>
        /// Snapshot of the selection; it stores only the element set.
        /// </summary>
        public class Memento
        {
            public HashSet<Element> Elements { get; set; }
        }
    }
}

/*
 * Turns XML streams into view, hierarchy, element-list and search-result models, reading each
 * attribute through the base class helpers with names qualified by XmlNamespace. For a view, the
 * dimensions are built first, each with its hierarchies, their levels and, when available, their
 * element trees. The element selections are built next and find their hierarchy inside those
 * dimensions. Element trees are built recursively, with each element linked to its parent and tied
 * to its hierarchy when one is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Common;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class ViewSerializer : SerializerBase
    {

        /// <summary>
        /// The document root is the view node itself and is passed whole to the XElement overload.
        /// </summary>
        public View DeserializeView(Stream xmlStream)
        {
            var document = XDocument.Load(xmlStream);

            var xmlView = document.Root;

            return DeserializeView(xmlView);
        }

        public View DeserializeView(XElement xmlView)
        {
            // Dimensions come first because every element selection looks up its hierarchy inside
            // them.
            var dimensions = CreateDimensions(xmlView);

            var view = new View(
                GetIntAttribute(xmlView, "id"),
                dimensions,
                new ReportID(GetIntAttribute(xmlView, "application-id"),
                GetIntAttribute(xmlView, "report-id")));
            // Selections are attached after construction because each needs the view as its owner.
            // ToList runs the lazy query once here, so lookups and warnings do not repeat on later
            // enumeration.
            view.ElementSelections = CreateElementSelections(view, xmlView, dimensions).ToList();

            return view;
        }

        /// <summary>
        /// Passing null as the dimension leaves the hierarchy's Dimension unset to any dimension.
        /// </summary>
        public Hierarchy DeserializeHierarchy(Stream xmlStream)
        {
            var document = XDocument.Load(xmlStream);

            var xmlHierarchy = document.Root;

            return CreateHierarchy(xmlHierarchy, null);
        }

        /// <summary>
        /// Returns a lazy sequence in which selections whose hierarchy is missing are dropped, so
        /// it can hold fewer items than there are element-selection nodes.
        /// </summary>
        private IEnumerable<ElementSelection> CreateElementSelections(View view, XElement xmlView, Dimensions dimensions)
        {
            var elementSelections = (from xmlElementSelection in xmlView.Elements(XName.Get("element-selection", XmlNamespace))
                                     select CreateElementSelection(xmlElementSelection)).Where(es => es != null);

            return elementSelections;

            ElementSelection CreateElementSelection(XElement xmlElementSelection)
            {
                var dimensionID = GetIntAttribute(xmlElementSelection, "dimension-id");
                var hierarchyID = GetIntAttribute(xmlElementSelection, "hierarchy-id");
                // Both IDs must match: hierarchy-id 2 with dimension-id 5 does not pick hierarchy
                // 2 of dimension 7.
                var hierarchy = dimensions.FirstHierarchyOrDefault(c => c.ID == hierarchyID && c.Dimension.ID == dimensionID);

                if (hierarchy == null)
                {
                    // The logger is resolved from the MvvmCross IoC container only when a
                    // hierarchy is missing.
                    Mvx.IoCProvider.Resolve<ILog>().Warn($"Hierarchy DimID_{dimensionID}/HierID_{hierarchyID} not found, not showing dimension in view");
                    return null;
                }

                var elementSelection = new ElementSelection(view, hierarchy)
                {
                    Enabled = GetBoolAttribute(xmlElementSelection, "enabled"),
                    Filtered = GetBoolAttribute(xmlElementSelection, "filtered"),
                    Header = GetStringAttribute(xmlElementSelection, "header"),
                    ElementDisplay = GetStringAttribute(xmlElementSelection, "element-display"),
                    NextElementID = GetStringAttribute(xmlElementSelection, "next-element-id"),
                    NextElementCaption = GetStringAttribute(xmlElementSelection, "next-element-caption"),
                    PreviousElementID = GetStringAttribute(xmlElementSelection, "previous-element-id"),
                    PreviousElementCaption = GetStringAttribute(xmlElementSelection, "previous-element-caption"),
                    VisibleInReducedList = GetBoolAttribute(xmlElementSelection, "visible-in-reduced-list")
                };


                // A disabled selection gets an empty element list and returns early, so
                // ResolveReferences and RememberState run only for enabled selections.
                if (!elementSelection.Enabled)
                {
                    elementSelection.SetElements(new List<Element>());
                    return elementSelection;
                }
                else
                {
                    // Each child element node is mapped by its id to an element of the matched
                    // hierarchy, keeping document order.
                    elementSelection.SetElements(from xmlElement in xmlElementSelection.Elements(XName.Get("element", XmlNamespace))
                                                 select CreateElement(xmlElement));
                }

                // These run after SetElements, with RememberState last, so both see the final
                // element list.
                elementSelection.ResolveReferences();
                elementSelection.RememberState();

                return elementSelection;

                // An id the hierarchy does not know is reported through Assertion.Assert, with the
                // id in the message.
                Element CreateElement(XElement xmlElement)
                {
                    var elementID = GetStringAttribute(xmlElement, "id");
                    var element = hierarchy?.GetElementByID(elementID);

                    Assertion.Assert(element != null, "Element with id " + elementID + " not existing");

                    return element;
                }
            }
        }

        private Dimensions CreateDimensions(XElement xmlView)
        {
            // Each dimension child node becomes one Dimension.
            var dimensions = new Dimensions(from xmlDimension in xmlView.Elements(XName.Get("dimension", XmlNamespace))
                                            select CreateDimension(xmlDimension));

            return dimensions;

            Dimension CreateDimension(XElement xmlDimension)
            {
                // The dimension is created before its hierarchies so each hierarchy can point back
                // to it.
                var dimension = new Dimension
                {
                    ID = GetIntAttribute(xmlDimension, "id"),
                    Name = GetStringAttribute(xmlDimension, "caption")
                };

                dimension.Hierarchies = (from xmlHierarchy in xmlDimension.Elements(XName.Get("hierarchy", XmlNamespace))
                                         select CreateHierarchy(xmlHierarchy, dimension)).ToList();

                return dimension;
            }
        }

        private Hierarchy CreateHierarchy(XElement xmlHierarchy, Dimension dimension)
        {
            // Fixed is false when the attribute is absent. A missing selection-mode gives null,
            // "single" gives Single, and any other value, such as "multi", gives Multi.
            var hierarchy = new Hierarchy
            {
                ID = GetIntAttribute(xmlHierarchy, "id"),
                Name = GetStringAttribute(xmlHierarchy, "caption"),
                Dimension = dimension,
                ElementCount = GetLongAttribute(xmlHierarchy, "element-count"),
                Enabled = GetBoolAttribute(xmlHierarchy, "enabled"),
                Fixed = GetNullableBoolAttribute(xmlHierarchy, "fixed") != null ? GetBoolAttribute(xmlHierarchy, "fixed") : false,
                SelectionMode = xmlHierarchy.Attribute("selection-mode") == null
                                  ? (SelectionMode?)null
                                  : (xmlHierarchy.Attribute("selection-mode").Value == "single"
                                        ? SelectionMode.Single
                                        : SelectionMode.Multi)
            };

            // Each level's Index is its position among the level nodes: the first gets 0 and the
            // third gets 2.
            hierarchy.Levels = xmlHierarchy.Elements(XName.Get("level", XmlNamespace))
                              .Select((xmlLevel, index) => CreateLevel(xmlLevel, index))
                              .ToList();

            Level CreateLevel(XElement xmlLevel, int index)
            {
                // A level's Enabled stays nullable, unlike the hierarchy's, so an absent attribute
                // stays distinguishable.
                var level = new Level
                {
                    Index = index,
                    Name = GetStringAttribute(xmlLevel, "caption"),
                    ElementCount = GetLongAttribute(xmlLevel, "element-count"),
                    Enabled = GetNullableBoolAttribute(xmlLevel, "enabled")
                };

                return level;
            }

            hierarchy.ElementsAvailable = GetBoolAttribute(xmlHierarchy, "elements-available");
            // The element tree is built and Init is called only when elements-available is true;
            // otherwise RootElement is not assigned here.
            if (hierarchy.ElementsAvailable)
            {
                hierarchy.RootElement = CreateTree(xmlHierarchy, hierarchy);
                // Init runs only after RootElement is assigned.
                hierarchy.Init();
            }

            return hierarchy;
        }

        /// <summary>
        /// The given node only contains the top-level element nodes; the root itself reads no
        /// attributes. The hierarchy is null for search results.
        /// </summary>
        private RootElement CreateTree(XElement xmlRootElement, Hierarchy hierarchy)
        {
            var rootElement = new RootElement();
            // The root is created first so its direct children can use it as their Parent; a missing
            // node, as a search result without a context tree, gives a root without children.
            rootElement.Children = (from xmlElement in xmlRootElement?.Elements(XName.Get("element", XmlNamespace)) ?? Enumerable.Empty<XElement>()
                                    select CreateElementRec(xmlElement, rootElement, hierarchy)).ToList();

            return rootElement;
        }

        /// <summary>
        /// Builds depth first: each element exists before its children, so they can take it as
        /// Parent. Recursion depth equals the XML nesting depth.
        /// </summary>
        private Element CreateElementRec(XElement xmlElement, Element parentElement, Hierarchy hierarchy)
        {
            // The type attribute is cast straight from its integer to ElementType, with no range
            // check here.
            var element = new Element
            {
                ID = GetStringAttribute(xmlElement, "id"),
                Name = GetStringAttribute(xmlElement, "caption"),
                Alias = GetStringAttribute(xmlElement, "alias"),
                HasChildren = GetBoolAttribute(xmlElement, "has-children"),
                ChildrenAvailable = GetBoolAttribute(xmlElement, "children-available"),
                LevelIndex = GetIntAttribute(xmlElement, "level"),
                Type = (ElementType)GetIntAttribute(xmlElement, "type"),
                Parent = parentElement
            };

            // Element lists and search results pass no hierarchy, so InitHierarchy is skipped for
            // them.
            if (hierarchy != null)
            {
                element.InitHierarchy(hierarchy);
            }

            element.Children = (from childElement in xmlElement.Elements(XName.Get("element", XmlNamespace))
                                select CreateElementRec(childElement, element, hierarchy))
                              .ToList();

            return element;
        }

        /// <summary>
        /// Top-level elements get a null Parent and no hierarchy, and children are built
        /// recursively below them.
        /// </summary>
        public List<Element> DeserializeElements(Stream xmlStream)
        {
            var document = XDocument.Load(xmlStream);

            var rootElement = document.Root;
            // A null root gives null rather than an empty list.
            if (rootElement == null)
            {
                return null;
            }

            // Only direct element children of the root become list items.
            return (from xmlElement in rootElement.Elements(XName.Get("element", XmlNamespace))
                    select CreateElementRec(xmlElement, null, null)).ToList();
        }

        /// <summary>
        /// Found IDs come from the root's direct element children, and the context tree comes from
        /// its context-tree-root node.
        /// </summary>
        public SearchResult DeserializeSearchResult(Stream xmlStream)
        {
            var xmlSearchResult = XDocument.Load(xmlStream).Root;

            var searchResult = new SearchResult
            {
                FoundElementIDs = xmlSearchResult?.Elements(XName.Get("element", XmlNamespace)).Select(xmlElement => GetStringAttribute(xmlElement, "id")).ToList(),
                ContextTreeRoot = CreateTree(xmlSearchResult?.Element(XName.Get("context-tree-root", XmlNamespace)), null)
            };

            return searchResult;
        }
    }
}

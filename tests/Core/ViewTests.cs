/*
 * Tests how views are read and how their element trees and selections behave, using the fixed
 * documents in ViewDocuments. A fake IReportWebService answers search, child and hierarchy
 * requests from those same documents, and records each call's arguments. Tests register it in the
 * container. They can then check what was sent, and that loading again sends no second request.
 * Each class needs CoreEnvironment's statics and so runs in StaticsCollection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Xunit;
using View = Pelmerel.Mobile.DeltaMaster.Core.Model.View.View;

namespace Tests.Core
{
    /// <summary>
    /// A report view as the server sends it: a time hierarchy with three levels whose second quarter
    /// is not loaded yet, a fixed product hierarchy sent without elements, and a selection of a
    /// hierarchy not in its dimension; and a report web service answering from the documents
    /// that follow it.
    /// </summary>
    public static class ViewDocuments
    {
        /// <summary>
        /// Q2 says it has children but they are not available, and the products hierarchy says its
        /// elements are not available. The last selection names hierarchy 100 under dimension 20.
        /// </summary>
        public static readonly string View = $"""
            <view {Xml.Ns} id="7" application-id="1" report-id="3">
              <dimension id="10" caption="Time">
                <hierarchy id="100" caption="Calendar" element-count="5" enabled="true" selection-mode="single" elements-available="true">
                  <level caption="Year" element-count="1"/><level caption="Quarter" element-count="2"/><level caption="Month" element-count="2"/>
                  <element id="Y" caption="2024" has-children="true" children-available="true" level="0" type="3">
                    <element id="Q1" caption="Q1" alias="First quarter" has-children="true" children-available="true" level="1" type="3">
                      <element id="M1" caption="Jan" has-children="false" children-available="false" level="2" type="3"/>
                      <element id="M2" caption="Feb" has-children="false" children-available="false" level="2" type="3"/>
                    </element>
                    <element id="Q2" caption="Q2" has-children="true" children-available="false" level="1" type="3"/>
                  </element>
                </hierarchy>
              </dimension>
              <dimension id="20" caption="Product">
                <hierarchy id="200" caption="Products" element-count="2" enabled="true" fixed="true" elements-available="false"/>
              </dimension>
              <element-selection dimension-id="10" hierarchy-id="100" enabled="true" filtered="false" header="Month" element-display="Jan" next-element-id="M2" visible-in-reduced-list="true">
                <element id="M1"/>
              </element-selection>
              <element-selection dimension-id="20" hierarchy-id="200" enabled="false" filtered="true" header="Product" element-display="All" visible-in-reduced-list="true">
                <element id="P1"/>
              </element-selection>
              <element-selection dimension-id="20" hierarchy-id="100" enabled="true" filtered="false" visible-in-reduced-list="true"/>
            </view>
            """;

        /// <summary>
        /// M4 is found. The context tree gives the path Y, Q2, M4 so the find can be placed in the
        /// loaded tree.
        /// </summary>
        private const string Search = $"""
            <search-result {Xml.Ns}>
              <element id="M4"/>
              <context-tree-root>
                <element id="Y" caption="2024" has-children="true" children-available="false" level="0" type="3">
                  <element id="Q2" caption="Q2" has-children="true" children-available="false" level="1" type="3">
                    <element id="M4" caption="Apr" has-children="false" children-available="false" level="2" type="3"/>
                  </element>
                </element>
              </context-tree-root>
            </search-result>
            """;

        /// <summary>
        /// The children of Q2: April, which search also returns, and May.
        /// </summary>
        private const string Children = $"""
            <elements {Xml.Ns}>
              <element id="M4" caption="Apr" has-children="false" children-available="false" level="2" type="3"/>
              <element id="M5" caption="May" has-children="false" children-available="false" level="2" type="3"/>
            </elements>
            """;

        /// <summary>
        /// The loaded products switch to multiple selection. P1 has caption B1 and alias Bikes.
        /// </summary>
        private const string Products = $"""
            <hierarchy {Xml.Ns} id="200" caption="Products" element-count="2" enabled="true" selection-mode="multiple" elements-available="true">
              <element id="P1" caption="B1" alias="Bikes" has-children="false" children-available="true" level="0" type="0"/>
              <element id="P2" caption="Cars" has-children="false" children-available="true" level="0" type="0"/>
            </hierarchy>
            """;

        /// <summary>
        /// Answers by member name; any other member gets the fake's empty value. Each answer parses
        /// its document anew, so calls never share objects.
        /// </summary>
        public static IReportWebService Server(out Fake<IReportWebService> fake) => Fake<IReportWebService>.Create(out fake, (member, args) => member switch
        {
            nameof(IReportWebService.FindElements) => Task.FromResult(new ViewSerializer().DeserializeSearchResult(Xml.Stream(Search))),
            nameof(IReportWebService.GetChildElements) => Task.FromResult(new ViewSerializer().DeserializeElements(Xml.Stream(Children))),
            nameof(IReportWebService.GetHierarchy) => Task.FromResult(new ViewSerializer().DeserializeHierarchy(Xml.Stream(Products))),
            _ => null
        });

        /// <summary>
        /// Every call parses a fresh view, so tests never share model objects.
        /// </summary>
        public static View Read() => new ViewSerializer().DeserializeView(Xml.Stream(View));

        /// <summary>
        /// Looks up an element by ID in the first hierarchy of the first dimension, the Calendar.
        /// </summary>
        public static Element Time(View view, string id) => view.Dimensions[0].Hierarchies[0].GetElementByID(id);
    }

    [Collection(StaticsCollection.Name)]
    public class ViewSerializerTests
    {
        [Fact]
        public void ViewIsBuiltWithLevelsTreeAndResolvedSelections()
        {
            // The environment is created only for its statics; this test makes no server calls.
            using var environment = new CoreEnvironment();
            var view = ViewDocuments.Read();

            Assert.Equal("7 1/3", $"{view.ID} {view.ReportID.ApplicationID}/{view.ReportID.RelativeReportID}");
            var calendar = view.Dimensions[0].Hierarchies[0];
            Assert.Same(view.Dimensions[0], calendar.Dimension);
            // Levels are numbered in document order, starting at zero.
            Assert.Equal(new[] { 0, 1, 2 }, calendar.Levels.Select(level => level.Index));
            Assert.Equal(SelectionMode.Single, calendar.SelectionMode);
            var january = ViewDocuments.Time(view, "M1");
            // M1 sits on the third level, which is Month.
            Assert.Equal("Month Calendar", january.Level.Name + " " + january.Hierarchy.Name);
            // Ancestors(false) leaves out the element itself and lists the nearest ancestor first.
            Assert.Equal(new[] { "Q1", "Y" }, january.Ancestors(false).Select(element => element.ID));
            // This is false even though the hierarchy element says elements-available="true".
            Assert.False(calendar.AllElementsAvailableFromStart);
            // A hierarchy sent without elements has no root element until it is loaded.
            Assert.Null(view.Dimensions[1].Hierarchies[0].RootElement);

            // The selection on a hierarchy of another dimension is dropped; the disabled one keeps
            // no elements.
            Assert.Equal(2, view.ElementSelections.Count);
            var month = view.ElementSelections[0];
            // The selection holds the same element object as the tree, not a copy.
            Assert.Same(january, Assert.Single(month.Elements));
            Assert.Same(ViewDocuments.Time(view, "M2"), month.NextElement);
            // Only next-element-id is given, so there is no previous element.
            Assert.Null(month.PreviousElement);
            Assert.Empty(view.ElementSelections[1].Elements);
            // Each remaining selection gives its header and element-display, joined with a comma.
            Assert.Equal("Month Jan, Product All", view.Description);
            // As the server sent it the selection is unchanged, so applying the view sends nothing.
            Assert.False(month.Changed);

            // A search result that finds nothing may come without a context tree.
            var nothing = new ViewSerializer().DeserializeSearchResult(Xml.Stream($"<search-result {Xml.Ns}/>"));
            Assert.Empty(nothing.FoundElementIDs);
            // The context tree root still exists, just with no children.
            Assert.Empty(nothing.ContextTreeRoot.Children);
        }
    }

    [Collection(StaticsCollection.Name)]
    public class ElementTreeTests
    {
        [Fact]
        public async Task SearchOnTheServerMergesBranchesAndLoadingChildrenKeepsTheFoundElement()
        {
            using var environment = new CoreEnvironment();
            // Registered after CoreEnvironment has installed a fresh container, so the model code
            // resolves this fake.
            MvvmCross.Mvx.IoCProvider.RegisterSingleton(ViewDocuments.Server(out var server));
            var view = ViewDocuments.Read();
            var calendar = view.Dimensions[0].Hierarchies[0];
            var (q1, q2) = (ViewDocuments.Time(view, "Q1"), ViewDocuments.Time(view, "Q2"));

            var april = Assert.Single(await calendar.Search("Apr", view.ReportID));
            // The search sends application 1, report 3, dimension 10, hierarchy 100 and the search
            // text.
            Assert.Equal(new object[] { 1, 3, 10, 100, "Apr" }, server.CallsTo(nameof(IReportWebService.FindElements)).Single());
            // The found April is hung under the existing Q2 object, and no second Q2 branch
            // appears under Y.
            Assert.Same(q2, april.Parent);
            Assert.Same(calendar, april.Hierarchy);
            Assert.Equal(new[] { q1, q2 }, ViewDocuments.Time(view, "Y").Children);

            await q2.EnsureChildrenAvailable(view.ReportID);
            await q2.EnsureChildrenAvailable(view.ReportID);
            // The second call finds the children already loaded and sends no request.
            Assert.Equal(new object[] { 1, 3, 10, 100, "Q2" }, server.CallsTo(nameof(IReportWebService.GetChildElements)).Single());
            // The April object that search found is kept as the first child, and May is added
            // after it with Q2 as parent.
            Assert.Same(april, q2.Children[0]);
            Assert.Equal("M5 Q2 Month", $"{q2.Children[1].ID} {q2.Children[1].Parent.ID} {q2.Children[1].Level.Name}");
            Assert.True(q2.ChildrenAvailable);
        }

        [Fact]
        public async Task UnloadedHierarchyIsLoadedOnceAndThenSearchedLocallyByDisplayName()
        {
            using var environment = new CoreEnvironment();
            MvvmCross.Mvx.IoCProvider.RegisterSingleton(ViewDocuments.Server(out var server));
            var products = ViewDocuments.Read().Dimensions[1].Hierarchies[0];

            // Loading twice sends only one GetHierarchy request, with application, report,
            // dimension and hierarchy IDs.
            await products.EnsureElementsAvailable(new ReportID(1, 3));
            await products.EnsureElementsAvailable(new ReportID(1, 3));
            Assert.Equal(new object[] { 1, 3, 20, 200 }, server.CallsTo(nameof(IReportWebService.GetHierarchy)).Single());
            Assert.Same(products, products.GetElementByID("P2").Hierarchy);
            // The loaded hierarchy's "multiple" mode replaces the mode it had before.
            Assert.Equal(SelectionMode.Multi, products.SelectionMode);

            // The local search ignores case and matches the alias, so "bIK" finds P1 through
            // "Bikes".
            Assert.Equal("P1", Assert.Single(await products.Search("bIK", new ReportID(1, 3))).ID);
            // "B1" is the caption, not the alias, so it finds nothing.
            Assert.Empty(await products.Search("B1", new ReportID(1, 3)));
            // Neither search called the server; the only call is the hierarchy load.
            Assert.Single(server.Calls);
        }
    }

    [Collection(StaticsCollection.Name)]
    public class ElementSelectionTests
    {
        [Fact]
        public void ChangedComparesWithTheRememberedSetAndAncestorPairsAreDetected()
        {
            using var environment = new CoreEnvironment();
            var view = ViewDocuments.Read();
            var selection = view.ElementSelections[0];
            var (q1, january) = (ViewDocuments.Time(view, "Q1"), ViewDocuments.Time(view, "M1"));

            // RememberState takes the set that Changed compares against.
            selection.RememberState();
            selection.Add(q1);
            Assert.True(selection.Changed);
            // Q1 is an ancestor of January, so the selection now holds an ancestor-descendant
            // pair.
            Assert.True(selection.HasAncestorDescendantPair());
            // Q1 shows by its alias and comes before Jan.
            Assert.Equal("First quarter, Jan", selection.CurrentElementDisplay);
            selection.RememberState();
            selection.SetElements(january, q1);
            // The same two elements in another order do not count as a change.
            Assert.False(selection.Changed);
            selection.SetElements(january, ViewDocuments.Time(view, "M2"));
            Assert.True(selection.Changed);
            // January and February are siblings, so no pair remains.
            Assert.False(selection.HasAncestorDescendantPair());
        }

        [Fact]
        public async Task ResetChoosesTheFirstTopElementOrAllLeavesOfAFixedHierarchy()
        {
            using var environment = new CoreEnvironment();
            MvvmCross.Mvx.IoCProvider.RegisterSingleton(ViewDocuments.Server(out _));
            var view = ViewDocuments.Read();
            var selection = view.ElementSelections[0];

            selection.Reset();
            // Reset on the calendar picks its first top element, the year Y.
            Assert.Equal(new[] { "Y" }, selection.Elements.Select(element => element.ID));
            // The products must be loaded before the selection can take them.
            await view.Dimensions[1].Hierarchies[0].EnsureElementsAvailable(view.ReportID);
            selection.ChangeHierarchy(view.Dimensions[1].Hierarchies[0]);
            // The products hierarchy is fixed, so changing to it selects all its leaves, P1 and
            // P2.
            Assert.Equal(new[] { "P1", "P2" }, selection.SortedElements.Select(element => element.ID));
            Assert.True(selection.Changed);
        }
    }
}

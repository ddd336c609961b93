/*
 * Checks that the protocol serializers turn server XML into the model, and that the storage
 * serializer from Serialization.GetSerializer writes the model and reads it back unchanged. Each
 * test reduces its result to one string with a Describe helper. The same expected string is then
 * compared before and after the round trip. The details and indicator tests also cover optional
 * attributes, ignored elements, and entries that are dropped.
 */
using System;
using System.IO;
using System.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Xunit;
using Application = Pelmerel.Mobile.DeltaMaster.Core.Model.Application.Application;

namespace Tests.Core
{
    public class ApplicationTreeSerializerTests
    {
        [Fact]
        public void ProtocolTreeIsReadWithIndicatorsAndSurvivesTheStorageRoundTrip()
        {
            // The portal-info element does not show up in the expected description, so it is
            // skipped.
            var read = new ApplicationTreeSerializer().DeserializeTyped(new StringReader($"""
                <application-tree {Xml.Ns}>
                  <application-group id="1" title="Group A">
                    <application id="1" title="Sales" kpi-title="Revenue" kpi-view-description="2024" kpi-color-class="1" kpi-formatted-value="12 M" has-dynamic-kpi="true"/>
                    <portal-info/>
                    <application-group id="2" title="Nested"><application id="2" title="Costs"/></application-group>
                  </application-group>
                </application-tree>
                """));

            // Costs has no KPI attributes, so its indicator fields are empty and its dynamic flag
            // is False. Sales shows kpi-color-class 1 as value class 1.
            const string expected = "G1 Group A[A1 Sales(Revenue|2024|1|12 M) True G2 Nested[A2 Costs(|||) False]]";
            Assert.Equal(expected, Describe(read));
            var sales = read.GetDescendants(false).OfType<Application>().First();
            // Reading sets parent links, so Sales points back to the top group.
            Assert.Same(read.Children[0], sales.Parent);

            // The storage format comes from its own serializer, not from the protocol one used
            // above.
            var serializer = Serialization.GetSerializer(ObjectType.ApplicationTree);
            var writer = new StringWriter();
            serializer.Serialize(read, writer);
            Assert.Equal(expected, Describe((ApplicationTree)serializer.Deserialize(new StringReader(writer.ToString()))));
        }

        /// <summary>
        /// Applications print their ID, title, static indicator fields and dynamic flag. Any other
        /// child is treated as a group and described recursively.
        /// </summary>
        private static string Describe(ApplicationGroup group) => string.Join(" ", group.Children.Select(child => child switch
        {
            Application a => $"A{a.SimpleID} {a.Title}({a.StaticIndicator.Title}|{a.StaticIndicator.ViewDescription}|{a.StaticIndicator.ValueClass?.ValueClass}|{a.StaticIndicator.FormattedValue}) {a.HasDynamicIndicator}",
            _ => $"G{child.SimpleID} {child.Title}[{Describe((ApplicationGroup)child)}]"
        }));
    }

    [Collection(StaticsCollection.Name)]
    public class ApplicationDetailsSerializerTests
    {
        [Fact]
        public void ProtocolDetailsAreReadWithStartItemsAndSurviveTheStorageRoundTrip()
        {
            using var environment = new CoreEnvironment();
            // The start report 3 and start folder 2 must resolve to the Revenue report and the
            // Sales folder.
            var read = new ApplicationDetailsSerializer().DeserializeTyped(new StringReader($"""
                <application-details {Xml.Ns} id="1" start-report-id="3" start-folder-id="2" confidentiality-level="0">
                  <report id="4" title="Overview" index="0" is-pre-calculated="true" kpi-color-class="-1" kpi-name="Margin" kpi-value="5 %"/>
                  <report-folder id="2" title="Sales" initial-view-description="All">
                    <report id="3" title="Revenue" index="1" is-pre-calculated="false" has-weather="true" show-in-folder="true" show-in-folders="2,5" kpi-filter="2024"/>
                  </report-folder>
                  <comment/>
                </application-details>
                """));

            // Overview is precalculated with color class -1 and has no folder list, which shows as
            // []. Revenue turns "2,5" into [2,5] and has only a KPI filter. The comment element
            // leaves no trace.
            const string expected = "start Revenue/Sales level 0: R1/4 Overview #0 True/False/False [] c-1 (Margin|5 %|) F1/2 Sales (All)[R1/3 Revenue #1 False/True/True [2,5] c (||2024)]";
            Assert.Equal(expected, Describe(read));

            // Stored details carry the application on every item instead of on the root.
            var serializer = Serialization.GetSerializer(ObjectType.ApplicationDetails);
            var writer = new StringWriter();
            serializer.Serialize(read, writer);
            Assert.Equal(expected, Describe((ApplicationDetails)serializer.Deserialize(new StringReader(writer.ToString()))));
        }

        /// <summary>
        /// Null-conditionals let a missing start report or folder print as empty instead of
        /// throwing.
        /// </summary>
        private static string Describe(ApplicationDetails details) =>
            $"start {details.StartReport?.Title}/{details.StartFolder?.Title} level {details.ConfidentialityLevel}: {Describe(details.ReportRoot)}";

        /// <summary>
        /// Reports and folders both print application/relative IDs; any child that is not a Report
        /// is cast to Folder.
        /// </summary>
        private static string Describe(Folder folder) => string.Join(" ", folder.Children.Select(child => child switch
        {
            Report r => $"R{r.BasicID.ApplicationID}/{r.BasicID.RelativeReportID} {r.Title} #{r.Index} {r.IsPrecalculated}/{r.HasWeather}/{r.ShowInFolder}"
                + $" [{string.Join(",", r.ShowInFolders ?? Array.Empty<int>())}] c{r.PrecalculatedIndicatorValueClass?.ValueClass} ({r.BaseKPIName}|{r.BaseKPIValue}|{r.BaseKPIFilter})",
            _ => $"F{((Folder)child).BasicID.ApplicationID}/{((Folder)child).BasicID.RelativeFolderID} {child.Title} ({((Folder)child).InitialViewDescription})[{Describe((Folder)child)}]"
        }));
    }

    public class IndicatorSerializerTests
    {
        [Fact]
        public void ReportIndicatorsKeepOnlyEntriesWithAValueClassKeyedByReport()
        {
            // The second entry has no indicator-value-class, so it is dropped.
            var indicators = new ReportIndicatorsSerializer().Deserialize(new StringReader("""
                <report-indicators has-result="false">
                  <report-kpi application-id="1" report-id="3" indicator-value-class="1" kpi-name="Margin" kpi-value="5 %" kpi-filter="2024"/>
                  <report-kpi application-id="1" report-id="4" kpi-name="ignored"/>
                </report-indicators>
                """));

            Assert.False(indicators.HasResult);
            // Entries are keyed by ReportID, so the lookup uses ReportID(1, 3) for application 1,
            // report 3.
            var indicator = Assert.Single(indicators.IndicatorByReport, pair => pair.Key.Equals(new ReportID(1, 3))).Value;
            Assert.Equal("1 Margin 5 % 2024", $"{indicator.IndicatorValueClass?.ValueClass} {indicator.KpiName} {indicator.KpiValue} {indicator.KpiFilter}");
            Assert.Single(indicators.IndicatorByReport);
        }

        [Fact]
        public void ReportHtmlMetaTagsGiveTheReportIndicatorAndViewTitle()
        {
            // Report details are read from meta tags in the HTML head, not from a protocol
            // element.
            var details = (ReportDetails)new ReportDetailsSerializer().Deserialize(new StringReader("""
                <html><head><meta name="pelmerel.initial-view-description" content="2024, Bikes">
                <meta name="pelmerel.report-indicator.color-class" content="-1"><meta name="pelmerel.report-indicator.kpi-value" content="7 %"></head></html>
                """));

            // There is no kpi-name meta tag, so KPIName stays empty and the string ends in a bare
            // separator.
            Assert.Equal("2024, Bikes|-1|7 %|", $"{details.InitialViewDescription}|{details.CalculatedIndicatorValueClass?.ValueClass}|{details.KPIValue}|{details.KPIName}");
        }
    }
}

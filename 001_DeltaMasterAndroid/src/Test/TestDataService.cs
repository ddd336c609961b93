/*
 * Data service that builds test data instead of contacting a server. GetObjectBundleByIDAsync
 * dispatches on object type to methods that either read bundled XML and HTML assets through
 * AssetHandler or generate applications and reports in code. Public flags, set after construction,
 * choose delays, report counts, detail pages, filler and pseudo-localized texts, and injected
 * ObjectExceptions. Private counters rotate exception kinds and filler text, so repeated calls
 * return different results. AssetHandler must be assigned before any call that reads assets.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core;
using Pelmerel.Mobile.Commons.Core.Localization;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Test;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using MvvmCross;

namespace DeltaMaster.Android.Test
{
    public class TestDataService : IChainableDataService
    {
        private int addedApplications;
        /// <summary>
        /// Multiplier used by Mix to spread small IDs across a range.
        /// </summary>
        private const int somePrime = 43427;
        /// <summary>
        /// Rising counter whose value modulo 8 picks the next injected exception kind. It is shared
        /// by every place that calls ThrowObjectException.
        /// </summary>
        private int exceptionType = 0;
        /// <summary>
        /// Counts calls only while ThrowObjectExceptionEverySecondTime is on. Its parity decides
        /// whether the call throws.
        /// </summary>
        private int throwExceptionCalled = 0;
        /// <summary>
        /// Counts TestTexts calls only while both filler flags are on. It decides which calls get
        /// the filler text.
        /// </summary>
        private int fillerTextCounter = 0;
        /// <summary>
        /// Used only for the one-in-three report detail failures.
        /// </summary>
        private readonly Random random;
        public DataServiceMode Mode { get; set; }
        public IDataService Next { get; set; }
        public bool SingleApplication { get; set; }
        public bool ManyApplications { get; set; }
        public bool Use1146ApplicationDetails { get; set; }
        public bool ThrowSometimesExceptionForReportDetails { get; set; }
        public bool ThrowObjectExceptions { get; set; }
        public bool ThrowObjectExceptionEverySecondTime { get; set; }
        public bool ThrottleSpeed { get; set; }
        public bool UseFillerTexts { get; set; }
        public bool UseFillerTextsEveryThirdTime { get; set; }
        public bool PseudoLocalizeContent { get; set; }
        public bool EmptyApplicationList { get; set; }
        public ReportsMode ReportsMode { get; set; }
        public ReportDetailsMode ReportDetailsMode { get; set; }
        public IAssetHandler AssetHandler { get; set; } 
        private readonly PseudoLocalizer pseudoLocalizer;
        /// <summary>
        /// Appended to generated texts when filler texts are enabled, to test layouts with long
        /// strings.
        /// </summary>
        public const string LoremIpsum = "Lorem ipsum dolor sit amet, consectetur adipisici elit, sed eiusmod tempor incidunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquid ex ea commodi consequat. Quis aute iure reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint obcaecat cupiditat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";

        /// <summary>
        /// Defaults give throttled responses, ten root reports plus folders per application, and
        /// one fixed report page, with all faults and text variants off.
        /// </summary>
        public TestDataService()
        {
            random = Random.Shared;
            pseudoLocalizer = new PseudoLocalizer();
            ManyApplications = false;
            Use1146ApplicationDetails = false;
            ThrowSometimesExceptionForReportDetails = false;
            ThrowObjectExceptions = false;
            ThrowObjectExceptionEverySecondTime = false;
            ThrottleSpeed = true;
            UseFillerTexts = false;
            UseFillerTextsEveryThirdTime = false;
            PseudoLocalizeContent = false;
            EmptyApplicationList = false;
            ReportsMode = ReportsMode.Some;
            ReportDetailsMode = ReportDetailsMode.Single;
        }

        /// <summary>
        /// The 1400 ms delay applies to every object type. Application details add another 1000 ms,
        /// giving about 2.4 seconds in total.
        /// </summary>
        public async Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            if (ThrottleSpeed)
            {
                await Task.Delay(1400);
            }

            // The injected exception check runs before dispatch, so it can fire for any ID, even
            // one whose type would later be rejected.
            MaybeThrowObjectException(id);
            switch (id.ObjectType)
            {
                case ObjectType.ApplicationTree:
                    return await GetApplicationTreeAsync();
                case ObjectType.ApplicationIndicator:
                    return await GetApplicationIndicatorAsync((ApplicationID)id.BasicID);
                case ObjectType.ApplicationDetails:
                    return await GetApplicationDetailsAsync((ApplicationID)id.BasicID);
                case ObjectType.ReportDetails:
                    return await GetReportDetailsAsync((ReportID)id.BasicID);
            }

            // Reached for any object type other than the four handled above.
            throw new System.InvalidOperationException("Invalid ID");
        }

        public async Task<ApplicationTree> GetApplicationTreeAsync()
        {
            // A cold task is created and then started, so the synchronous asset read runs on the
            // thread pool instead of the caller's thread.
            var task = new Task<ApplicationTree>(GetApplicationTree);
            task.Start();
            return await task;
        }

        public ApplicationTree GetApplicationTree()
        {
            return new ApplicationTreeSerializer().DeserializeTyped(
                AssetHandler.GetAssetAsStream("test_data/ApplicationGroupsTree.xml"));
        }

        public async Task<ApplicationIndicator> GetApplicationIndicatorAsync(ApplicationID applicationID)
        {
            var task = new Task<ApplicationIndicator>(() => { return GetApplicationIndicator(applicationID); });
            task.Start();
            return await task;
        }

        private ApplicationIndicator GetApplicationIndicator(ApplicationID applicationID)
        {
            return new ApplicationIndicator
            {
                Title = TestTexts("Name Async"),
                ValueClass = new IndicatorValueClass(Mix(applicationID.ID, 7, 1) - 3),
                ViewDescription = TestTexts("View Description Async"),
                FormattedValue = TestTexts("42%")
            };
        }

        public async Task<ApplicationDetails> GetApplicationDetailsAsync(ApplicationID applicationID)
        {
            if (ThrottleSpeed)
            {
                // Extra delay on top of the one in GetObjectBundleByIDAsync.
                await Task.Delay(1000);
            }

            var task = new Task<ApplicationDetails>(() => { return GetApplicationDetails(applicationID); });
            task.Start();
            return await task;
        }

        public ApplicationDetails GetApplicationDetails(ApplicationID applicationID)
        {
            // This fixed asset ignores both applicationID and ReportsMode.
            if (Use1146ApplicationDetails)
            {
                return new ApplicationDetailsSerializer().DeserializeTyped(
                    new StringReader(AssetHandler.GetAssetAsString("test_data/ApplicationDetails_1146.xml")));
            }

            var index = 0;
            var applicationDetails = new ApplicationDetails();
            if (ReportsMode == ReportsMode.None)
            {
                return applicationDetails;
            }

            // Many gives 100 root reports, Some gives 10, and any other mode apart from None gives
            // 1.
            var numberOfReports = ReportsMode == ReportsMode.Many
                ? 100
                : ReportsMode == ReportsMode.Some
                    ? 10
                    : 1;
            // index keeps counting across the root reports, the folders and the final report, so
            // every report ID within one application is unique.
            for (int relativeReportID = 0; relativeReportID < numberOfReports; relativeReportID++)
            {
                applicationDetails.ReportRoot.Children.Add(
                    AddReportDetails(new Report("", "", "")
                    {
                        Title = TestTexts($"Report {index}"),
                        BasicID = new ReportID(applicationID.ID, index),
                        Parent = applicationDetails.ReportRoot,
                        ShowInFolder = true
                    })
                );
                index++;
            }

            // For Some, root reports get IDs 0 to 9, the three folders hold 10 to 59, 60 to 109
            // and 110 to 159, and the last root report is 160. That makes 161 reports in all. For
            // Many, the folders start at 100 and the last report is 250.
            if (ReportsMode == ReportsMode.Many || ReportsMode == ReportsMode.Some)
            {
                // Zero is the same number passed to the first FolderID below.
                applicationDetails.StartFolderID = 0;
                for (int folder = 0; folder < 3; folder++)
                {
                    var currentFolder = new Folder(new FolderID(applicationID.ID, folder))
                    {
                        Title = TestTexts($"Folder {folder}"),
                        Parent = applicationDetails.ReportRoot,
                    };
                    applicationDetails.ReportRoot.Children.Add(currentFolder);
                    for (int relativeReportID = 0; relativeReportID < 50; relativeReportID++)
                    {
                        currentFolder.Children.Add(
                            AddReportDetails(new Report("", "", "")
                            {
                                Title = TestTexts($"Report {index}"),
                                BasicID = new ReportID(applicationID.ID, index),
                                Parent = currentFolder,
                                ShowInFolder = true
                            })
                        );
                        index++;
                    }
                }

                // The last root report takes the next ID after the folder reports.
                applicationDetails.ReportRoot.Children.Add(AddReportDetails(
                    new Report("", "", "")
                    {
                        Title = TestTexts($"Report {index}"),
                        BasicID = new ReportID(applicationID.ID, index),
                        Parent = applicationDetails.ReportRoot
                    })
                );
            }
            return applicationDetails;
        }

        /// <summary>
        /// Copies RelativeReportID into Index and clears any precalculated value class. It returns
        /// the same instance, so it can be used inline inside Children.Add.
        /// </summary>
        private static Report AddReportDetails(Report report)
        {
            report.Index = report.BasicID.RelativeReportID;
            report.PrecalculatedIndicatorValueClass = null;
            return report;
        }

        public async Task<ReportDetails> GetReportDetailsAsync(ReportID id)
        {
            var task = new Task<ReportDetails>(() => { return GetReportDetails(id); });
            task.Start();
            return await task;
        }

        public ReportDetails GetReportDetails(ReportID reportID)
        {
            // When enabled, about one call in three throws. The exception kind follows the same
            // rotation as MaybeThrowObjectException.
            if (ThrowSometimesExceptionForReportDetails && random.Next(3) == 0)
            {
                ThrowObjectException(new ID(reportID, ObjectType.ReportDetails));
            }

            switch (ReportDetailsMode)
            {
                case ReportDetailsMode.Single:
                    return ReportDetailsFromFile("Report_a1146_r234.html");
                case ReportDetailsMode.OneOfThree:
                    int[] relativeReportIDs = {200, 234, 298};
                    // Mix(id, 3) picks the page. Relative ID 0 gives 0, so the r200 page. ID 1
                    // gives 43427 % 3 = 2, so the r298 page.
                    return ReportDetailsFromFile(
                        $"Report_a1146_r{relativeReportIDs[Mix(reportID.RelativeReportID, relativeReportIDs.Length)]}.html");
                case ReportDetailsMode.FontTest:
                    return ReportDetailsFromFile("FontTest.html");
                case ReportDetailsMode.ZoomTest:
                    return ReportDetailsFromFile("ZoomTest.html");
                case ReportDetailsMode.WebToAppConnectorTest:
                    return ReportDetailsFromFile("WebToAppConnectorTest.html");
                case ReportDetailsMode.AppToWebConnectorTest:
                    return ReportDetailsFromFile("AppToWebConnectorTest.html");
                case ReportDetailsMode.FromUrl:
                    // Downloads synchronously. The wait blocks the thread-pool thread running the
                    // task, and network failures surface as WebClient exceptions.
                    return ReportDetailsFromUrl("http://report-host.example/number.html");
                default:
                    // Any ReportDetailsMode without a case ends here.
                    throw new Exception();
            }
        }

        private static ReportDetails ReportDetailsFromUrl(string url)
        {
            using (var webClient = new WebClient())
            {
                var htmlText = webClient.DownloadString(url);
                return new ReportDetails(htmlText);
            }
        }

        /// <summary>
        /// Reads the HTML asset by name through AssetHandler, relative to the asset root.
        /// </summary>
        private ReportDetails ReportDetailsFromFile(string file)
        {
            var htmlText = AssetHandler.GetAssetAsString(file);
            return new ReportDetails(htmlText);
        }

        private void MaybeThrowObjectException(ID id)
        {
            if (!ThrowObjectExceptions)
            {
                return;
            }

            if (ThrowObjectExceptionEverySecondTime)
            {
                // Because the increment is postfix, calls with counter values 0, 2, 4 return, and
                // calls with 1, 3, 5 throw. So the first call passes and the second throws.
                if ((throwExceptionCalled++ % 2) == 0)
                {
                    return;
                }
            }

            ThrowObjectException(id);
        }

        private void ThrowObjectException(ID id)
        {
            // The kinds cycle 0 to 7. The first injected exception wraps NoHostException, the
            // eighth is a bare ObjectException, and the ninth starts over.
            int objectExceptionType = exceptionType++ % 8;
            switch (objectExceptionType)
            {
                case 0:
                    throw new ObjectException(new NoHostException(), id);
                case 1:
                    throw new ObjectException(new NoCredentialException(), id);
                case 2:
                    throw new ObjectException(new NetworkNotAvailableException(), id);
                case 3:
                    throw new ObjectException(new NetworkException(string.Empty), id);
                case 4:
                    throw new ObjectException(new AuthenticationFailedException(null), id);
                case 5:
                    throw new ObjectException(new ObjectNotExistingException(null), id);
                case 6:
                    throw new ObjectException(new Pelmerel.Mobile.Commons.Core.Net.Exceptions.ServerException(new ServerError {Code = 0, Title = "Title", Message = "Message"}, null), id);
                case 7:
                    throw new ObjectException(id);
            }
        }

        /// <summary>
        /// Deterministic pseudo-random bucket. For example, Mix(2, 10) = 86854 % 10 = 4. Large
        /// sources can overflow int and wrap negative, and C# % keeps the sign.
        /// </summary>
        private static int Mix(int source, int exclusiveMaximum, int shift = 0)
        {
            return ((source * somePrime) + shift) % exclusiveMaximum;
        }

        private string TestTexts(string @default)
        {
            // With UseFillerTexts alone, every text gets the filler. With every-third also on, the
            // counter advances only then, so calls 1, 4, 7 get it and the others get "".
            var loremText = UseFillerTexts && (!UseFillerTextsEveryThirdTime || (fillerTextCounter++ % 3) == 0)
                ? LoremIpsum
                : "";
            // Pseudo-localization puts a fixed prefix before the transformed text. The filler,
            // when present, is appended after either variant.
            return (PseudoLocalizeContent
                       ? "Äy" + pseudoLocalizer.PseudoLocalize(@default)
                       : @default)
                   + loremText;
        }
    }
}

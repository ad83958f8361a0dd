using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.FeatureToggles;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    /// <summary>Shares the preference store (the default pin map) with the preference tests, so runs apart from them.</summary>
    [Collection("Preference store")]
    public class PinMapTests : IDisposable
    {
        /// <summary>
        /// Two sites, DUT pins A and B, system pin VCC. B's routes share one multiplexed
        /// connection. The loaded event counts 1 system and 1 shared connection, and 2 channels on
        /// each site. The connection to undeclared site 5 adds no site to the counts.
        /// </summary>
        private const string TwoSites = @"<PinMap xmlns=""http://www.ni.com/TestStand/SemiconductorModule/PinMap.xsd"">
  <Pins><DUTPin name=""A"" /><DUTPin name=""B"" /><SystemPin name=""VCC"" /></Pins>
  <Sites><Site siteNumber=""0"" /><Site siteNumber=""1"" /></Sites>
  <Connections>
    <Connection pin=""A"" siteNumber=""0"" /><Connection pin=""A"" siteNumber=""1"" />
    <MultiplexedConnection><Route pin=""B"" siteNumber=""0"" /><Route pin=""B"" siteNumber=""1"" /></MultiplexedConnection>
    <SystemConnection pin=""VCC"" /><Connection pin=""B"" siteNumber=""5"" />
  </Connections>
</PinMap>";

        /// <summary>
        /// A fresh temp directory per test instance, removed with its files in Dispose.
        /// </summary>
        private readonly string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public PinMapTests()
        {
            // Clears the default pin map left in the shared preference store by any earlier test.
            SetDefaultPinMap(string.Empty);
        }

        public void Dispose()
        {
            // The toggle is static and several tests turn it on, so it is reset after each test.
            IFConvertersFeatureToggles.IsPerProjectPinMapEnabled = false;
            Directory.Delete(directory, true);
        }

        private static void SetDefaultPinMap(string path)
        {
            var preferences = new PinSiteAwarePreferences();
            preferences.FullFilePath.CurrentValue = path;
            preferences.CommitChanges();
        }

        private string Write(string name, string content)
        {
            var path = Path.Combine(directory, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The plug-in composed with a document manager in the test's directory, started with the command line.</summary>
        private (CompositionHost Host, DocumentManager DocumentManager) Start(params string[] commandLine)
        {
            var host = TestHost.Compose();
            var documentManager = new DocumentManager(host, directory, new CommandLineArguments(commandLine));
            // Files with this extension open as pin map definitions.
            documentManager.FileTypes[".pinmapxml"] = PinMapDefinition.ModelDefinitionTypeKeyword;
            // Registered under both interfaces so composed plug-in parts can reach the document
            // manager.
            host.Container.ComposeExportedValue<IDocumentManager>(documentManager);
            host.Container.ComposeExportedValue<IDocumentTypeManager>(documentManager);
            return (host, documentManager);
        }

        /// <summary>
        /// The usage log is shared and only grows. Only events logged during the action are
        /// returned.
        /// </summary>
        private static List<UsageEvent> Logged(Action action)
        {
            var before = CoreEventSource.Log.LoggedUsage.Count;
            action();
            return CoreEventSource.Log.LoggedUsage.Skip(before).ToList();
        }

        private static IEnumerable<object> AddedReasons(IEnumerable<UsageEvent> events) =>
            events.Where(e => e.EventKey == PinMapUsageEvent.DefaultPinMapAddedEventKey).Select(e => e.Data["AddedReason"]);

        /// <summary>
        /// Only with the toggle on and a default path is the pin map added, with reason
        /// "NewProject". Assert.All holds vacuously when nothing is added.
        /// </summary>
        [Theory]
        [InlineData(true, true, 1)]
        [InlineData(false, true, 0)]
        [InlineData(true, false, 0)]
        public void ANewProjectGetsTheDefaultPinMapOnceAndActiveOnlyWithPerProjectPinMapsAndAPath(bool perProjectPinMaps, bool hasPath, int expected)
        {
            IFConvertersFeatureToggles.IsPerProjectPinMapEnabled = perProjectPinMaps;
            var path = Write("default.pinmapxml", TwoSites);
            SetDefaultPinMap(hasPath ? path : string.Empty);
            var (_, documentManager) = Start();
            Project project = null;

            var events = Logged(() => project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result);

            Assert.Equal(Enumerable.Repeat(path, expected), project.EnvoysInSourceFile.Select(e => e.GetFilePath()));
            Assert.All(project.EnvoysInSourceFile, e => Assert.True(IsActiveAttachedProperty.GetIsActive(e)));
            Assert.Equal(Enumerable.Repeat("NewProject", expected), AddedReasons(events));
        }

        [Fact]
        public void TheCommandLinePinMapIsAddedInsteadOfTheDefaultAndMadeActive()
        {
            IFConvertersFeatureToggles.IsPerProjectPinMapEnabled = true;
            SetDefaultPinMap(Write("default.pinmapxml", TwoSites));
            var bench = Write("bench.pinmapxml", TwoSites);
            var (host, documentManager) = Start("-pinMap", bench);
            host.GetSharedExportedValue<AddPinMapProjectInitialization>().UseCommandLinePinMap = true;
            var activeFileManager = host.GetSharedExportedValue<ActiveFileManager>();
            var announced = new List<Envoy>();
            // ActiveFileChanged may be raised more than once; Distinct checks every raise names
            // the same envoy.
            activeFileManager.ActiveFileChanged += (sender, e) => announced.Add(e.ActiveFileEnvoy);
            Project project = null;

            var events = Logged(() => project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result);

            var envoy = Assert.Single(project.EnvoysInSourceFile);
            Assert.Equal(bench, envoy.GetFilePath());
            Assert.True(IsActiveAttachedProperty.GetIsActive(envoy));
            Assert.Same(envoy, activeFileManager.GetActiveFileEnvoy(PinMapDefinition.ModelDefinitionTypeKeyword));
            Assert.Same(envoy, Assert.Single(announced.Distinct()));
            // Only "CommandLine" is logged, so the default pin map was not added at all.
            Assert.Equal(new[] { "CommandLine" }, AddedReasons(events));
        }

        [Fact]
        public void ACommandLinePinMapAlreadyInTheProjectIsNotAddedAgainAndAnotherTakesTheActiveSlot()
        {
            IFConvertersFeatureToggles.IsPerProjectPinMapEnabled = true;
            var path = Write("default.pinmapxml", TwoSites);
            SetDefaultPinMap(path);
            // A path through "." with a differently cased name still counts as the default file.
            // The project gets one pin map and a single "NewProject" event.
            var (_, sameFile) = Start("-pinMap", Path.Combine(directory, ".", "DEFAULT.pinmapxml"));
            var (_, otherFile) = Start("-pinMap", Write("bench.pinmapxml", TwoSites));

            var sameEvents = Logged(() => Assert.Single(sameFile.NewProjectAsync(new ProjectCreateInfo()).Result.EnvoysInSourceFile));
            var project = otherFile.NewProjectAsync(new ProjectCreateInfo()).Result;

            Assert.Equal(new[] { "NewProject" }, AddedReasons(sameEvents));
            // The default is added first and left inactive; the command-line pin map follows and
            // is the active one.
            Assert.Equal(new[] { (path, false), (Path.Combine(directory, "bench.pinmapxml"), true) },
                project.EnvoysInSourceFile.Select(e => (e.GetFilePath(), IsActiveAttachedProperty.GetIsActive(e))));
        }

        [Fact]
        public void ANewPinMapIsWrittenFromTheEmptyTemplateAndLoadsBackWithOneSite()
        {
            var (_, documentManager) = Start();
            documentManager.NewProjectAsync(new ProjectCreateInfo()).Wait();
            var envoy = documentManager.CreateNewDocumentAsync(PinMapDefinition.ModelDefinitionTypeKeyword).Result.Envoy;
            var service = envoy.GetReferencedFileService();
            byte[] streamed;
            // Streamed bytes are kept to prove the saved file holds exactly the same content.
            using (var stream = (MemoryStream)service.SaveReferencedFileToStream())
            {
                streamed = stream.ToArray();
            }

            service.SaveAsync().Wait();
            service.LoadAsync().Wait();

            Assert.False(envoy.IsNewAndUnsaved);
            Assert.Equal(streamed, File.ReadAllBytes(envoy.GetFilePath()));
            var pinMap = ((PinMapDefinition)envoy.ReferenceDefinition).PinMap;
            // The empty template has a single site 0 and no pins.
            Assert.Equal(new[] { 0 }, pinMap.GetSites);
            Assert.Empty(pinMap.GetPins);
        }

        [Fact]
        public void AFileThatIsNotAPinMapLogsALoadFailureAndNoLoadedEvent()
        {
            var (_, documentManager) = Start();
            var project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result;
            Envoy envoy = null;

            // AddExistingFile still returns an envoy for an unreadable file, with no definition.
            // The one logged event is a load failure carrying only the file name. A later load
            // throws InvalidDataException.
            var events = Logged(() => envoy = project.AddExistingFile(null, Write("broken.pinmapxml", "<Sites />")));

            Assert.Null(envoy.ReferenceDefinition);
            Assert.Equal(new object[] { FileLoadUsageEvent.LoadFailureEventKey, "broken.pinmapxml" }, new[] { Assert.Single(events).EventKey, events[0].Data["FileName"] });
            Assert.ThrowsAsync<InvalidDataException>(() => envoy.GetReferencedFileService().LoadAsync()).Wait();
        }

        [Fact]
        public void TheLoadedEventCountsSitesPinsSystemAndSharedConnectionsAndHashesThePaths()
        {
            var (_, documentManager) = Start();
            var project = documentManager.NewProjectAsync(new ProjectCreateInfo()).Result;
            var path = Write("counted.pinmapxml", TwoSites);

            // A successful load logs exactly one event.
            var data = Assert.Single(Logged(() => project.AddExistingFile(null, path))).Data;

            Assert.Equal(new object[] { 2, 3, 1, 1 }, new[] { "NumberOfSites", "NumberOfPins", "NumberOfSystemConnections", "NumberOfSharedChannels" }.Select(k => data[k]));
            Assert.Equal(new[] { 2, 2 }, data["ChannelsPerSite"]);
            // The event carries hashes of the project and pin map paths, never the paths
            // themselves.
            Assert.Equal((PinMapUsageEvent.ComputeCEIPLoggingHash(project.StoragePath), PinMapUsageEvent.ComputeCEIPLoggingHash(path)), (data["ProjectHash"], data["PinMapHash"]));
            // Fixes the hash of one constant path, so any change to how ComputeCEIPLoggingHash
            // hashes fails here.
            Assert.Equal("koliY6kgTiRSnhB0XB/YcxMAt9k=", PinMapUsageEvent.ComputeCEIPLoggingHash(@"C:\Projects\Bench.pinmapxml"));
        }
    }
}

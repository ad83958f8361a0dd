// Stands in for the host framework's TestStand integration (NationalInstruments.InstrumentFramework.TestStandIntegration):
// the application launcher the shell exports (TestStand is not installed here; where exports go, the files it was asked to open), what a
// hosted instrument offers for integration (its channels), the session that edits an incomplete configuration file,
// and a plain exporter: it writes the configuration file (the document's name and content, then each channel the
// filter keeps) to the export directory, asks the launcher to open it if told to, and calls back when done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.InstrumentFramework.TestStandIntegration
{
    public interface ITestStandApplicationLauncher
    {
        bool IsApplicationInstalled { get; }

        string GetExportDirectoryPath();

        void Launch(string configurationFilePath);
    }

    /// <summary>
    /// The shell's launcher: TestStand is not installed beside the stand-in host, exports go to a TestStand folder in the
    /// user's documents, and it keeps the files it was asked to open.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(ITestStandApplicationLauncher))]
    public sealed class TestStandApplicationLauncher : ITestStandApplicationLauncher
    {
        public bool IsApplicationInstalled => false;

        public IList<string> LaunchedFiles { get; } = new List<string>();

        public string GetExportDirectoryPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TestStand");

        public void Launch(string configurationFilePath) => LaunchedFiles.Add(configurationFilePath);
    }

    public interface ITestStandIntegrationOperations
    {
        bool IsIntegrationSupported { get; }

        /// <summary>The name of the instrument's session.</summary>
        string SessionName { get; }

        IEnumerable<IChannel> Channels { get; }
    }

    public interface ITestStandIntegrationOperationsProvider
    {
        bool TestStandEditModeInProgress { get; set; }

        ITestStandIntegrationOperations TestStandIntegrationOperations { get; }
    }

    public interface ITestStandConfigurationFileEditSession
    {
        string StoragePath { get; }

        int ExportedSiteNumber { get; }

        void Close();
    }

    public sealed class TestStandConfigurationFileExporter
    {
        public const string ConfigurationFileExtension = ".tsconfig";

        private readonly ITestStandApplicationLauncher launcher;
        private readonly string documentName;
        private readonly string exportDirectory;
        private readonly string documentExtension;
        private readonly string documentContent;
        private readonly bool launchApplicationAfterExport;
        private readonly Predicate<IChannel> filter;

        public TestStandConfigurationFileExporter(ICompositionHost host, ITestStandApplicationLauncher launcher, string documentName, string exportDirectory, string documentExtension, string documentContent, bool launchApplicationAfterExport, Predicate<IChannel> filter)
        {
            this.launcher = launcher;
            this.documentName = documentName;
            this.exportDirectory = exportDirectory;
            this.documentExtension = documentExtension;
            this.documentContent = documentContent;
            this.launchApplicationAfterExport = launchApplicationAfterExport;
            this.filter = filter;
        }

        /// <summary>Writes the file of the providers that support integration; false when none does.</summary>
        public bool ExportConfigurationFile(IEnumerable<ITestStandIntegrationOperationsProvider> providers, object options, Action onComplete)
        {
            var operations = providers.Select(p => p.TestStandIntegrationOperations).Where(o => o.IsIntegrationSupported).ToList();
            if (!operations.Any())
            {
                return false;
            }

            Directory.CreateDirectory(exportDirectory);
            var path = Path.Combine(exportDirectory, documentName + ConfigurationFileExtension);
            new XElement(
                "TestStandConfiguration",
                new XElement("Document", new XAttribute("Name", documentName + documentExtension), documentContent),
                operations.Select(o => new XElement(
                    "Session",
                    new XAttribute("Name", o.SessionName),
                    o.Channels.Where(c => filter(c)).Select(c => new XElement("Channel", new XAttribute("Site", c.Site), new XAttribute("SystemPin", c.IsSystemPin))))))
                .Save(path);
            if (launchApplicationAfterExport)
            {
                launcher.Launch(path);
            }

            onComplete?.Invoke();
            return true;
        }
    }
}

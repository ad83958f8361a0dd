using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// What the export to TestStand dialog asks: the configuration's name, the directory it goes to, whether TestStand
    /// opens it afterwards, and which hosted instruments' sessions it holds.
    /// </summary>
    public abstract class ExportTestStandConfigurationViewModel : BaseViewModel
    {
        private readonly ExportTestStandConfigurationPreferences _preferences = new ExportTestStandConfigurationPreferences();

        protected ExportTestStandConfigurationViewModel(string documentName, PlatformImage icon, string exportDirectory)
        {
            DocumentName = documentName;
            Icon = icon;
            ExportDirectoryString = exportDirectory;
            ConfigurationName = _preferences.DefaultConfigurationName.CurrentValue;
            LaunchTestStandAfterExport = _preferences.LaunchTestStandAfterExport.CurrentValue;
        }

        public string DocumentName { get; }

        public PlatformImage Icon { get; }

        public string ConfigurationName { get; set; }

        public string ExportDirectoryString { get; set; }

        public bool LaunchTestStandAfterExport { get; set; }

        /// <summary>
        /// Gets the sessions of the hosted instruments that support the export.
        /// </summary>
        public IList<string> Sessions { get; } = new List<string>();

        /// <summary>
        /// Gets a value indicating whether the dialog follows the instruments' state while it shows.
        /// </summary>
        public bool IsObservingInstrumentState { get; private set; }

        public void InitializeData(IEnumerable<ITestStandIntegrationOperationsProvider> providers)
        {
            Sessions.Clear();
            Sessions.AddRange(providers.Select(p => p.TestStandIntegrationOperations).Where(o => o.IsIntegrationSupported).Select(o => o.SessionName));
        }

        public void StartInstrumentStateObservation() => IsObservingInstrumentState = true;

        public void StopInstrumentStateObservation() => IsObservingInstrumentState = false;
    }

    /// <summary>
    /// The export of the hosted instruments' sessions, to TestStand's export directory.
    /// </summary>
    public sealed class SessionCentricExportTestStandConfigurationViewModel : ExportTestStandConfigurationViewModel
    {
        public SessionCentricExportTestStandConfigurationViewModel(string documentName, PlatformImage icon, string exportDirectory)
            : base(documentName, icon, exportDirectory)
        {
        }
    }

    /// <summary>
    /// The export of the active pin map's pins (those the filter keeps), to the project's directory.
    /// </summary>
    public sealed class PinCentricExportTestStandConfigurationViewModel : ExportTestStandConfigurationViewModel
    {
        public PinCentricExportTestStandConfigurationViewModel(string documentName, PlatformImage icon, Project project, IPinMapService pinMapService, System.Predicate<IChannel> channelFilter)
            : base(documentName, icon, Path.GetDirectoryName(project.StoragePath))
        {
            PinMapService = pinMapService;
            ChannelFilter = channelFilter;
        }

        public IPinMapService PinMapService { get; }

        public System.Predicate<IChannel> ChannelFilter { get; }
    }
}

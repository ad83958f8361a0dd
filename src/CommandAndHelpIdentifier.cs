using NationalInstruments.DataManagement.Design;
namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    ///  This contains the command and helpId constants.
    ///  The guidelines for writing the command Ids are as follows.
    ///  All the commands which are of type stings should be prefixed with the command identifier of the UserInterfaceService that provides the command.
    ///  Next append it with a dot.
    ///  Followed by the event name. e.g. "NationalInstruments.TestAndMeasurement.Editing.GraphDocumentCommands.HideDataPanel"
    /// Help ids are named in the following format: "DomainOrFeature_PropertyGridName_Label"
    /// </summary>
    /// <seealso cref="NationalInstruments.InstrumentFramework.Document.UnifiedTaskPropertyGridHelpIds" />
    public sealed class CommandAndHelpIdentifier
    {
        /// <summary>
        /// The data viewer view mode, time domain.
        /// </summary>
        public const string DataViewerTimeDomainMode = "NI.InstrumentFramework.TaskDocumentCommands:DataViewer_TimeDomainMode";
        /// <summary>
        /// The data viewer view mode, statistics
        /// </summary>
        public const string DataViewerStatisticsMode = "NI.InstrumentFramework.TaskDocumentCommands:DataViewer_StatisticsMode";
        /// <summary>
        /// The data viewer view mode, empty
        /// </summary>
        public static string DataViewerEmptyMode { get; } = "NI.InstrumentFramework.TaskDocumentCommands:" + GraphDataView.EmptyModeIdentifier;
        /// <summary>
        /// Stop all outputs
        /// </summary>
        public const string StopAllOutputs = "NI.InstrumentFramework.TaskDocumentCommands:StopAllOutputs";
        /// <summary>
        /// Edit the workspace
        /// </summary>
        public const string EditWorkspace = "NI.InstrumentFramework.TaskDocumentCommands:EditWorkspace";
        /// <summary>
        /// Export to TestStand
        /// </summary>
        public const string ExportTestStandConfigurationFile = "NI.InstrumentFramework.TaskDocumentCommands:ExportTestStandConfigurationFile";
        /// <summary>
        /// Disabled export to TestStand
        /// </summary>
        public const string ExportTestStandConfigurationFileDisabled = "NI.InstrumentFramework.TaskDocumentCommands:ExportToTestStandNotAllowedWithAllSites";
        /// <summary>
        /// Toggle show small matrix panels
        /// </summary>
        public const string ToggleSmallPanels = "NI.InstrumentFramework.TaskDocumentCommands:HideSmalls";
        /// <summary>
        /// Active pin map section label
        /// </summary>
        public const string ActivePinMapLabel = "NI.InstrumentFramework.TaskDocumentCommands:ActivePinMapToolBarLabel";
        /// <summary>
        /// Active Pin Map Text Box
        /// </summary>
        public const string ActivePinMapTextBox = "NI.InstrumentFramework.TaskDocumentCommands:ActivePinMapTextBoxCommand";
        /// <summary>
        /// Command to set the filter for the site names.
        /// </summary>
        public const string SiteFilter = "NI.InstrumentFramework.TaskDocumentCommands:SiteFilter";
        /// <summary>
        /// Site filter indicator.
        /// </summary>
        public const string SiteFilterIndicator = "NI.InstrumentFramework.TaskDocumentCommands:SiteFilterIndicator";
        /// <summary>
        /// Capture Data
        /// </summary>
        public const string CaptureData = "NI.InstrumentFramework.TaskDocumentCommands:CaptureData";
        /// <summary>
        /// Capture screenshot
        /// </summary>
        public const string CaptureScreenshot = "NI.InstrumentFramework.TaskDocumentCommands:CaptureScreenshot";
        /// <summary>
        /// Show API Guide
        /// </summary>
        public const string ShowApiGuide = "NI.InstrumentFramework.TaskDocumentCommands:ApiGuide";
        /// <summary>
        /// Show the relevant data when the type of data is automatically determined.
        /// </summary>
        public const string Auto = "NI.InstrumentFramework.TaskDocumentCommands:Auto";
        /// <summary>
        /// Hide the data.
        /// </summary>
        public const string Hide = "NI.InstrumentFramework.TaskDocumentCommands:NoPlot";
        /// <summary>
        /// Always show the related data.
        /// </summary>
        public const string Show = "NI.InstrumentFramework.TaskDocumentCommands:Plot";
        /// <summary>
        /// The internal diagnostics menu weight.
        /// </summary>
        public const double InternalDiagnosticsWeight = 0d;
        /// <summary>
        /// Make the current container active.
        /// </summary>
        public const string MakeActive = "NI.InstrumentFramework.TaskDocumentCommands:MakeActive";
        /// <summary>
        /// Make the current container inactive.
        /// </summary>
        public const string MakeInactive = "NI.InstrumentFramework.TaskDocumentCommands:MakeInactive";
        /// <summary>
        /// Undo one transaction.
        /// </summary>
        public const string Undo = "NI.InstrumentFramework.TaskDocumentCommands:Undo";
        /// <summary>
        /// Redo one transaction.
        /// </summary>
        public const string Redo = "NI.InstrumentFramework.TaskDocumentCommands:Redo";
        /// <summary>
        /// The base command identifier used for prefixing.
        /// </summary>
        private const string BaseCommandIdentifier = "NI.InstrumentFramework.TaskDocumentCommands:";
        /// <summary>
        /// Separator command
        /// </summary>
        public static string SeparatorCommand => BaseCommandIdentifier + "SeparatorCommand" + ++_separatorCount;
        /// <summary>
        /// Not referenced by any member shown in this class; the public menu weight constant is
        /// InternalDiagnosticsWeight.
        /// </summary>
        private const double LowestMenuWeight = 0d;
        /// <summary>
        /// Counter that makes each separator command identifier unique.
        /// </summary>
        private static int _separatorCount;
    }
}

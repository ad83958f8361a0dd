// Stands in for the host's data viewer and recording commands (NationalInstruments.DataManagement): the graph view
// modes and the flag that offers the empty one, the graph panel's view model (and the one of the edit site's active
// editor), the data
// viewer's commands, the recording commands (routed to the document's editor) and the view model of a recording
// provider that the recording buttons show, the data viewer's strings.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Shell;

namespace NationalInstruments.DataManagement.Design
{
    public enum GraphViewerMode
    {
        TimeDomain,
        Statistics,
        Empty,
        FreeWell
    }

    public static class GraphDataViewerFactory
    {
        /// <summary>Whether the graph offers its empty mode (settable, off).</summary>
        public static bool EnableEmptyMode { get; set; }
    }

    /// <summary>The view model of a graph panel: its time-domain graph, the mode it shows, whether its data is live.</summary>
    public interface IGraphPanelViewModel
    {
        NationalInstruments.Controls.Graph TimeDomainGraph { get; }

        GraphViewerMode CurrentMode { get; set; }

        bool LiveData { get; set; }
    }

    public static class DataViewerDocumentCommands
    {
        public static readonly ICommandEx GraphGroupCommand = new ShellRelayCommand { UniqueId = "NI.DataViewer:Graph", LabelTitle = "Graph" };

        public static readonly ShellRoutedCommand IgnoreStartTimeCommand = new ShellRoutedCommand { UniqueId = "NI.DataViewer:IgnoreStartTime", LabelTitle = "Ignore Start Time" };

        public static readonly ShellRoutedCommand AllowAxisEditsCommand = new ShellRoutedCommand { UniqueId = "NI.DataViewer:AllowAxisEdits", LabelTitle = "Allow Axis Edits" };

        public static readonly ShellRoutedCommand ShowAbsoluteTimeCommand = new ShellRoutedCommand { UniqueId = "NI.DataViewer:ShowAbsoluteTime", LabelTitle = "Show Absolute Time" };

        /// <summary>The graph view model of the site's active editor; null when it shows no graph.</summary>
        public static IGraphPanelViewModel GetGraphViewModelFromEditSite(DocumentEditSite site) => site?.ActiveDocument?.Editors.Select(e => e.ViewModel).OfType<IGraphPanelViewModel>().FirstOrDefault();
    }

    public static class RecordingDataCommands
    {
        public static readonly ShellRoutedCommand CaptureFromDocumentCommand = new ShellRoutedCommand { UniqueId = "NI.Recording:CaptureFromDocument", LabelTitle = "Capture" };

        public static readonly ICommandEx RecordDataCommand = new ShellRelayCommand { UniqueId = "NI.Recording:Record", LabelTitle = "Record" };

        public static readonly ShellRoutedCommand ContinuousRecordDataCommand = new ShellRoutedCommand { UniqueId = "NI.Recording:Continuous", LabelTitle = "Continuous" };

        public static readonly ShellRoutedCommand TimedRecordDataCommand = new ShellRoutedCommand { UniqueId = "NI.Recording:Timed", LabelTitle = "Timed" };

        public static readonly ShellRoutedCommand CaptureFromRecordingCommand = new ShellRoutedCommand { UniqueId = "NI.Recording:CaptureFromRecording", LabelTitle = "Capture" };

        public static readonly ShellRoutedCommand StopRecordDataCommand = new ShellRoutedCommand { UniqueId = "NI.Recording:Stop", LabelTitle = "Stop Recording" };
    }

    /// <summary>What the recording buttons show of a recording provider.</summary>
    public class DataRecordingProviderViewModel
    {
        public DataRecordingProviderViewModel(IDataRecordingProvider provider)
        {
            Provider = provider;
        }

        public IDataRecordingProvider Provider { get; }
    }

    /// <summary>Lays the ways to start a recording out beside each other.</summary>
    public class StartRecordingButtonLayoutFactory : ICommandVisualLayoutFactory
    {
        public StartRecordingButtonLayoutFactory(DataRecordingProviderViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public DataRecordingProviderViewModel ViewModel { get; }

        public System.Windows.FrameworkElement CreateLayout(ICommandEx groupCommand, IEnumerable<System.Windows.FrameworkElement> children)
        {
            var panel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, DataContext = ViewModel };
            children.ForEach(child => panel.Children.Add(child));
            return panel;
        }
    }

    public class StopRecordingButtonFactory : ICommandVisualFactory
    {
        public StopRecordingButtonFactory(DataRecordingProviderViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public DataRecordingProviderViewModel ViewModel { get; }

        public System.Windows.FrameworkElement CreateVisual(ICommandEx command) =>
            new System.Windows.Controls.Button { Command = command, Content = (command as ShellRoutedCommand)?.LabelTitle, DataContext = ViewModel };
    }
}

namespace NationalInstruments.DataManagement.Resources
{
    public static class LocalizedStrings
    {
        public static string DataViewer_TimeDomainMode => "Time Domain";

        public static string DataViewer_StatisticsMode => "Statistics";
    }
}

using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    internal sealed class TaskLayoutBuilder : LayoutBuilder
    {
        #region private fields

        private const double VisualizationViewMinimumWidth = 520;
        /// <summary>
        /// Computed once at type load from the shared settings panel width plus the 520
        /// visualization minimum, so a large section always has room for one settings panel beside
        /// the visualization; with a 300-wide panel this is 820.
        /// </summary>
        private static readonly double _largePanelsViewMinimumWidth = (double)InstrumentPanelsResources.Instance["SettingsPanelWidth"] + VisualizationViewMinimumWidth;

        #endregion

        #region constructors

        internal TaskLayoutBuilder(IContainerLayoutSource containerLayoutSource)
        {
            ContainerLayoutSource = containerLayoutSource;
        }

        #endregion

        #region protected properties
        // Note: These properties and methods copied from InstrumentSinglePanelLayoutBuilder.
        // Since we no longer use that class, we copied the properties and methods we need.
        protected override IContainerLayoutSource ContainerLayoutSource { get; }

        /// <summary>
        /// Read from the shared resource on every access, unlike the large-section minimum, which
        /// keeps the value captured when the type first loaded.
        /// </summary>
        protected override double SmallPanelWidth => (double)InstrumentPanelsResources.Instance["SettingsPanelWidth"];

        protected override double LargeSectionMinWidth => _largePanelsViewMinimumWidth;

        /// <remarks>
        /// For Tasks, we don't want splitters between the button panel and the configuration panel, so we override the parent implementation
        /// by adding a check to make sure we don't use <see cref="GridSplitter"/>s in horizontal containers with a zero index.
        /// </remarks>
        protected override bool CanAddHorizontalContainerSplitter(int containerIndex) => containerIndex != 0;

        /// <inheritdoc/>
        /// <remarks>
        /// Hosted editors bind the row minimum height to their instrument view model.
        /// Other visuals get a fixed minimum height based on the presentation.
        /// </remarks>
        protected override void ApplyRowMinHeightBasedOnVisual(RowDefinition rowdefinition, FrameworkElement visualElement, PanelPresentation presentation)
        {
            if (visualElement is IHostedDocumentEditor hostedDocumentEditor)
            {
                if (hostedDocumentEditor.EditControl.ViewModel is BaseDocumentEditControlViewModel viewModel)
                {
                    // This cast throws if the hosted editor's instrument view model does not
                    // implement IInstrumentPanelsInstrumentViewModel, so every hosted task editor
                    // is expected to supply one.
                    var instrumentViewModel = (IInstrumentPanelsInstrumentViewModel)viewModel.InstrumentViewModel;
                    var binding = new Binding
                    {
                        Path = new PropertyPath(nameof(IInstrumentPanelsInstrumentViewModel.MinimumHeight)),
                        Source = instrumentViewModel
                    };
                    // Binding rather than copying the value lets the row minimum follow later
                    // changes to the instrument view model's MinimumHeight.
                    rowdefinition.SetBinding(RowDefinition.MinHeightProperty, binding);
                }
            }
            else//legacy default overridden by task SDK document, instead of respective task item
            {
                // Only visuals that are not hosted editors get these fixed minimums: 500 for large
                // presentation and 235 otherwise, so small and any other presentation share the
                // smaller value.
                rowdefinition.MinHeight = presentation == PanelPresentation.Large ? 500 : 235;
            }
        }

        #endregion
    }
}

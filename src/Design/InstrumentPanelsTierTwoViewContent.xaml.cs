using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Displays the TierTwo dialog user interface.
    /// </summary>
    /// <remarks>
    /// A user control that displays a <see cref="ListBox"/> of items and a one button panel for each
    /// list item. Only the panel for the currently selected button is displayed.
    /// </remarks>
    public partial class InstrumentPanelsTierTwoViewContent
    {
        private readonly InstrumentPanelsTierTwoViewContentViewModel _instrumentPanelsTierTwoViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentPanelsTierTwoViewContent"/> class.
        /// </summary>
        /// <param name="viewModel">The view model associated with this TierTwo UI. May not be <c>null</c>.</param>
        public InstrumentPanelsTierTwoViewContent(InstrumentPanelsTierTwoViewContentViewModel viewModel)
        {
            // The data context is set before InitializeComponent, so the XAML bindings resolve
            // against this view model from their first evaluation.
            _instrumentPanelsTierTwoViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            // Undo and redo key bindings are attached to the control itself, so they work while
            // focus is inside the dialog.
            UndoRedoCommands.InitializeUndoRedoCommandBindings(InputBindings);
        }

        /// <summary>
        /// Gets the model associated with this TierTwo UI.
        /// </summary>
        public InstrumentPanelsTierTwoViewContentViewModel InstrumentPanelsTierTwoViewModel
        {
            get { return _instrumentPanelsTierTwoViewModel; }
        }
    }
}

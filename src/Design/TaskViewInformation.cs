using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides information about the default <see cref="TaskView"/>
    /// </summary>
    public sealed class TaskViewInformation : BaseDocumentEditControlViewModelInfo<TaskViewModel, TaskView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskViewInformation"/> class
        /// using default values.
        /// </summary>
        /// <param name="document">Document for this view information</param>
        /// <param name="instrument">Instrument for this view information</param>
        public TaskViewInformation(NationalInstruments.Shell.Document document, IInstrument instrument) : this(document, instrument, PanelPresentation.Windowed)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskViewInformation"/> class
        /// using the specified panel presentation.
        /// </summary>
        /// <param name="document">Document for this view information</param>
        /// <param name="instrument">Instrument for this view information</param>
        /// <param name="panelPresentation">The panel's presentation</param>
        public TaskViewInformation(NationalInstruments.Shell.Document document, IInstrument instrument, PanelPresentation panelPresentation)
            : base(TaskView.UniqueId, document, Resources.Strings.Graph, instrument, panelPresentation)
        {
        }
    }
}

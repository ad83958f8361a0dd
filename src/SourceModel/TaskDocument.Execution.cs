using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// What the execution service of a <see cref="TaskDocument"/>'s task tells the document.
    /// </summary>
    public partial class TaskDocument
    {
        /// <summary>
        /// The task was reserved for running or released: the shell asks again which of the document's commands can
        /// run.
        /// </summary>
        internal void OnTaskReserveUnreserve()
        {
            CommandExtensions.InvalidateRequerySuggested();
        }
    }
}

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Receives notice when a task document's editor status changes.
    /// </summary>
    public interface ITaskDocumentEditorStatusUpdateObserver
    {
        /// <summary>
        /// Called when a document has been updated.
        /// </summary>
        void OnTaskDocumentEditorStatusUpdated(TaskDocument sender);
    }
}

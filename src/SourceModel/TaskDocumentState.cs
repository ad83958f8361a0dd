namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Where a task document is in its life: open, closing (its instrument shutting down) or closed.
    /// </summary>
    public enum TaskDocumentState
    {
        Normal,
        Finalizing,
        Finalized
    }
}

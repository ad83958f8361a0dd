namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Constants of the task source model.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The XML namespace of task elements.
        /// </summary>
        public const string Namespace = TaskNamespaceSchema.ParsableNamespaceName;
    }
}

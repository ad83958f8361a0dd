namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The envoy service of a task that observes the task's instrument from its creation until it shuts down.
    /// </summary>
    public interface ITaskInstrumentObserverService : IInstrumentStateObserver, IInstrumentAttributeObserver
    {
        void OnInstrumentCreated(IInstrument instrument);

        void OnInstrumentAboutToShutdown(IInstrument instrument);
    }
}

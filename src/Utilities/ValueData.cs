namespace NationalInstruments.InstrumentFramework.Document.Utilities
{
    /// <summary>
    /// A value chosen from a list.
    /// </summary>
    public sealed class ValueData<T>
    {
        public ValueData(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

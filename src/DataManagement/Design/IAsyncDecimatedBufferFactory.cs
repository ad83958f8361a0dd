using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Controls.Data;

namespace NationalInstruments.InstrumentFramework.Document.DataManagement.Design
{
    /// <summary>
    /// Hands out the decimated buffers a live graph of a document fills; the document disposes them when it closes.
    /// </summary>
    public interface IAsyncDecimatedBufferFactory
    {
        AsyncDecimatedBuffer GetNewAsyncDecimatedBuffer(int sampleCapacity, Size screenSize, IList<IRangeDataMapper> rangeMappers, NationalInstruments.Composition.ICompositionHost host);
    }
}

using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework.Document.DataManagement.Design
{
    /// <summary>
    /// Gives the buffers that decimate a live graph's data for its screen size.
    /// </summary>
    public interface IAsyncDecimatedBufferFactory
    {
        AsyncDecimatedBuffer GetNewAsyncDecimatedBuffer(int sampleCapacity, Size screenSize, IList<IRangeDataMapper> rangeMappers, ICompositionHost host);
    }
}

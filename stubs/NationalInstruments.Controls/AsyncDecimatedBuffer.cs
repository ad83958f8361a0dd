// Stands in for the host's graph controls (NationalInstruments.Controls): the buffer of samples a live graph fills,
// decimated for the screen size it shows; disposed when its document closes.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Controls
{
    /// <summary>A buffer of samples decimated for the screen size a live graph shows.</summary>
    public sealed class AsyncDecimatedBuffer : IDisposable
    {
        public AsyncDecimatedBuffer(int sampleCapacity, System.Windows.Size screenSize, IList<IRangeDataMapper> rangeMappers, object host)
        {
            SampleCapacity = sampleCapacity;
            ScreenSize = screenSize;
        }

        public int SampleCapacity { get; }

        public System.Windows.Size ScreenSize { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }
}

// Stands in for the host framework's analog waveform (NationalInstruments.AnalogWaveform<T>): samples with
// a channel name, unit, precision timing and extended properties.
using System;
using System.Collections;

namespace NationalInstruments
{
    public class AnalogWaveform<T>
    {
        private readonly T[] samples;

        public AnalogWaveform(int sampleCount)
        {
            samples = new T[sampleCount];
        }

        public int SampleCount => samples.Length;

        public string ChannelName { get; set; }

        public string UnitDescription { get; set; }

        public PrecisionWaveformTiming PrecisionTiming { get; set; }

        public Hashtable ExtendedProperties { get; } = new Hashtable();

        /// <summary>Copies the first <paramref name="sampleCount"/> samples of the source into the destination.</summary>
        public static void CopySamples(AnalogWaveform<T> source, AnalogWaveform<T> destination, int sampleCount)
        {
            Array.Copy(source.samples, destination.samples, sampleCount);
        }
    }

    public class PrecisionWaveformTiming
    {
    }
}

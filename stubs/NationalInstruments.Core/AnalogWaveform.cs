// Stands in for the host framework's analog waveform (NationalInstruments.AnalogWaveform<T>): samples with
// a channel name, unit, precision timing (a regular sample interval, and the start when known) and extended properties.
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

        public static AnalogWaveform<T> FromArray1D(T[] data)
        {
            var waveform = new AnalogWaveform<T>(data.Length);
            Array.Copy(data, waveform.samples, data.Length);
            return waveform;
        }

        /// <summary>A copy of the samples.</summary>
        public T[] GetRawData() => (T[])samples.Clone();

        public string ChannelName { get; set; }

        public string UnitDescription { get; set; }

        public PrecisionWaveformTiming PrecisionTiming { get; set; }

        public bool IsPrecisionTimingInitialized => PrecisionTiming != null;

        public Hashtable ExtendedProperties { get; } = new Hashtable();

        /// <summary>Copies the first <paramref name="sampleCount"/> samples of the source into the destination.</summary>
        public static void CopySamples(AnalogWaveform<T> source, AnalogWaveform<T> destination, int sampleCount)
        {
            Array.Copy(source.samples, destination.samples, sampleCount);
        }
    }

    public class PrecisionWaveformTiming
    {
        private PrecisionWaveformTiming(PrecisionTimeSpan sampleInterval, PrecisionDateTime? startTime = null)
        {
            SampleInterval = sampleInterval;
            StartTime = startTime;
        }

        /// <summary>The time of the first sample, when known.</summary>
        public PrecisionDateTime? StartTime { get; }

        /// <summary>The time between two samples.</summary>
        public PrecisionTimeSpan SampleInterval { get; }

        public static PrecisionWaveformTiming CreateWithRegularInterval(PrecisionTimeSpan sampleInterval) => new PrecisionWaveformTiming(sampleInterval);

        public static PrecisionWaveformTiming CreateWithRegularInterval(PrecisionTimeSpan sampleInterval, PrecisionDateTime startTime) => new PrecisionWaveformTiming(sampleInterval, startTime);
    }
}

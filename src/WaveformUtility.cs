using System;
using System.Linq;
using NationalInstruments.PlatformFramework;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This static class is used to perform miscellaneous operations on <see cref="NationalInstruments.AnalogWaveform{T}"/>.
    /// </summary>
    public static class WaveformUtility
    {
        /// <summary>
        /// Copy <see cref="NationalInstruments.AnalogWaveform{T}"/>.
        /// </summary>
        /// <param name="sourceWaveform">Source waveform.</param>
        /// <param name="sampleCount">Desired number of samples.</param>
        /// <returns>The copied waveform.</returns>
        public static AnalogWaveform<double> CopySamplesAndProperties(this AnalogWaveform<double> sourceWaveform, int sampleCount)
        {
            // Do not copy if the destination sample count is greater than or equal to the actual sample count.
            if (sampleCount >= sourceWaveform.SampleCount)
            {
                // The source instance itself is returned, not a copy, so callers must not assume
                // they own the result when sampleCount is at or above the source count.
                return sourceWaveform;
            }
            // Reached only when sampleCount is below the source count, so the destination is
            // always a truncated copy.
            var destinationWaveform = new AnalogWaveform<double>(sampleCount)
            {
                ChannelName = sourceWaveform.ChannelName,
                PrecisionTiming = sourceWaveform.PrecisionTiming,
                UnitDescription = sourceWaveform.UnitDescription
            };
            // Extended properties are copied by key string; the destination starts empty, so the
            // Contains check only guards against keys that collide after ToString.
            foreach (DictionaryEntry pair in sourceWaveform.ExtendedProperties)
            {
                if (!destinationWaveform.ExtendedProperties.Contains(pair.Key.ToString()))
                {
                    // Values are added as they are, so reference-typed values end up shared
                    // between the source and the copy.
                    destinationWaveform.ExtendedProperties.Add(pair.Key.ToString(), pair.Value);
                }
            }
            // Copies the first sampleCount samples, for example 1000 of a 5000-sample source.
            AnalogWaveform<double>.CopySamples(sourceWaveform, destinationWaveform, sampleCount);
            return destinationWaveform;
        }
    }
}
